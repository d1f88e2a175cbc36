// Build step, not part of the site: fits a copy of the served EF6 provider (built for System.Data.SQLite 1.0.115.5,
// whose native part is not served) to the managed System.Data.SQLite 2.0.4: ParseConnectionString takes a fourth
// bool (strict, false as before), and changes() stands for the interop-only last_rows_affected().
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;

static class PatchSqliteEf6
{
    static void Main(string[] args)
    {
        var module = ModuleDefinition.ReadModule(args[0]);
        var sqlite = module.AssemblyReferences.Single(r => r.Name == "System.Data.SQLite");
        sqlite.Version = new System.Version(2, 0, 4, 0);
        foreach (var method in module.GetTypes().SelectMany(t => t.Methods).Where(m => m.HasBody))
        {
            var il = method.Body.GetILProcessor();
            foreach (var ins in method.Body.Instructions.ToList())
            {
                var called = ins.Operand as MethodReference;
                if (called != null && called.Name == "ParseConnectionString" && called.Parameters.Count == 3)
                {
                    var parse = new MethodReference(called.Name, called.ReturnType, called.DeclaringType);
                    foreach (var p in called.Parameters) parse.Parameters.Add(new ParameterDefinition(p.ParameterType));
                    parse.Parameters.Add(new ParameterDefinition(module.TypeSystem.Boolean));
                    il.InsertBefore(ins, il.Create(OpCodes.Ldc_I4_0));
                    ins.Operand = parse;
                }
                var text = ins.Operand as string;
                if (text != null) ins.Operand = text.Replace("last_rows_affected()", "changes()");
            }
        }
        module.Attributes &= ~ModuleAttributes.StrongNameSigned;
        module.Write(args[1]);
    }
}
