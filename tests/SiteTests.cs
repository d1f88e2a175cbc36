/*
 * Tests the running site end to end over HTTP and checks its database with the sqlite3
 * command-line tool. Site is one class fixture shared by every test in SiteTests: it copies src to
 * a temporary folder, removes the database file, runs start.sh, and polls the home page until it
 * shows Logged. xUnit builds a new SiteTests for each test, and its constructor logs in as admin,
 * so each test begins with an admin session held in that instance's cookies. Go posts multipart
 * forms without following redirects, while Add and Gone wrap form posts and SQL checks. All tests
 * share one site and database, so they create rows with their own names and compare counts rather
 * than absolute values.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Xunit;

// The site, started by start.sh on a copy of src/ with a fresh database.
public class Site : IDisposable
{
    /// <summary>
    /// A new folder name for each fixture, so copies from earlier runs are never reused.
    /// </summary>
    public readonly string Root = Path.GetTempPath() + Guid.NewGuid();
    readonly Process server;

    public Site()
    {
        // Four levels up from the test binary folder is taken as the repository root, which holds
        // src and start.sh.
        var repo = AppDomain.CurrentDomain.BaseDirectory + "/../../../..";
        Process.Start("cp", $"-r {repo}/src {Root}").WaitForExit();
        File.Delete(Root + "/App_Data/ClothMarket.db");
        // Passes start.sh the port 18080, which the HttpClient below targets, the copied folder,
        // and 19000.
        server = Process.Start("bash", $"{repo}/start.sh 18080 {Root} 19000");
        // Polls up to 120 times, a second apart. Go returns an empty string while the connection
        // is refused. Each probe builds a SiteTests, which also tries the admin login. If the text
        // never appears, the constructor still returns.
        for (int i = 0; i < 120 && !new SiteTests(this).Go("/").Contains("Logged"); i++) Thread.Sleep(1000);
    }

    public string Sql(string sql, object value)
    {
        // The value is bound to ?1 by a sqlite3 .parameter command and is not quoted, so it must
        // be a single word. Several statements in one call each print their rows, with columns
        // joined by | and rows on separate lines.
        var sqlite = new ProcessStartInfo("sqlite3", $"-cmd \".parameter set ?1 {value}\" {Root}/App_Data/ClothMarket.db \"{sql}\"");
        sqlite.RedirectStandardOutput = true;
        sqlite.UseShellExecute = false;
        // Reading to the end also waits for sqlite3 to finish; the trimmed output is empty when no
        // row is printed.
        return Process.Start(sqlite).StandardOutput.ReadToEnd().Trim();
    }

    public void Dispose() => Process.Start("kill", server.Id.ToString()).WaitForExit();
}

public class SiteTests : IClassFixture<Site>
{
    readonly Site site;
    /// <summary>
    /// Redirects are not followed, so tests can assert the Location target, and the handler's
    /// cookies carry the login into every later request from this instance.
    /// </summary>
    readonly HttpClient web = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri("http://127.0.0.1:18080") };
    public SiteTests(Site site) { this.site = site; Login("admin"); }

    // GETs, or POSTs "name=value" fields ("name=@f.png" sends file f.png); answers the redirect target, else the page.
    public string Go(string path, params string[] fields)
    {
        // Splitting on = keeps only the first two parts, and f[1][0] throws on an empty value, so
        // every field needs a non-empty value without a second =.
        var form = new MultipartFormDataContent();
        foreach (var f in fields.Select(f => f.Split('=')))
            if (f[1][0] == '@') form.Add(new ByteArrayContent(new byte[1]), f[0], f[1].Substring(1)); else form.Add(new StringContent(f[1]), f[0]);
        // A connection failure surfaces from .Result as an AggregateException and gives an empty
        // string, which the startup poll relies on.
        try
        {
            // Any field makes the request a POST, and no fields make it a GET.
            var r = (fields.Length > 0 ? web.PostAsync(path, form) : web.GetAsync(path)).Result;
            // The redirect target comes before the body, so callers compare the result with paths
            // such as /Admin/AdminView.
            return r.Headers.Location?.OriginalString ?? r.Content.ReadAsStringAsync().Result;
        }
        catch (AggregateException) { return ""; }
    }

    /// <summary>
    /// Uses the name as the password, which is how Add creates every test user.
    /// </summary>
    string Login(string name) => Go("/Account/ValidateLogin", "username=" + name, "password=" + name);

    string Add(string table, string name)
    {
        // Users get a name.png picture and an email of name@x; items get description d, type t and
        // price 5, which later assertions match.
        if (table == "UserProfile") Go("/Account/SignUp", "name=" + name, "password=" + name, "email=" + name + "@x", "profilePic=@" + name + ".png");
        else Go("/Admin/Add", "name=" + name, "description=d", "type=t", "price=5", "picturePath=@" + name + ".png");
        // Returns the new row's Id, or several Ids on separate lines if the same name was added
        // more than once.
        return site.Sql($"select Id from {table} where name = ?1", name);
    }

    // Each "table column" has no row left with that id.
    void Gone(string id, params string[] columns)
    {
        // For example, "ContactTable Id" becomes "select * from ContactTable where Id = ?1"; empty
        // output means no row is left.
        foreach (var c in columns) Assert.Equal("", site.Sql("select * from " + c.Replace(" ", " where ") + " = ?1", id));
    }

    [Fact]
    public void SiteStarts_WithRoutesErrorPageAndForms()
    {
        Assert.Contains("No HTTP resource", Go("/api/x"));
        Assert.Contains("An error occurred", Go("/Account/delmsg/0"));
        // Each pair is a page and the form action it must post to; the check looks for "/Action"
        // followed by a double quote.
        foreach (var f in ("Account/Login ValidateLogin,Account/Register SignUp,Home/Contact messageContact,Admin/AddItemsView Add,Admin/UpdateItemsView Update,"
            + "Admin/DeleteItemsView Delete,Admin/DeleteUserView DeleteUser,Admin/SearchItemView Searchitem,Admin/SearchUserView SearchUser,Admin/UpdateUserView UpdateUser").Split(',').Select(f => f.Split(' ')))
            Assert.Contains("/" + f[1] + "\"", Go("/" + f[0]));
    }

    [Fact]
    public void Login_AdminToAdminView_UserToHome_WrongPasswordToRegister()
    {
        Add("UserProfile", "ann");
        // A user with an empty type is sent to /, and after type is set to Admin the same login
        // goes to the admin view.
        Assert.Equal("/", Login("ann"));
        Assert.Contains("Logged in: ann", Go("/"));
        site.Sql("update UserProfile set type = 'Admin' where name = ?1", "ann");
        Assert.Equal("/Admin/AdminView", Login("ann"));
        // With no password, the login fails and the page returned contains SignUp.
        Assert.Contains("SignUp", Go("/Account/ValidateLogin", "username=ann"));
    }

    [Fact]
    public void CheckUsername()
    {
        Assert.Equal("true", Go("/Account/CheckUsername?Username=admin"));
        Assert.Equal("false", Go("/Account/CheckUsername?Username=x"));
    }

    [Fact]
    public void LogOff_ClearsTheUsername()
    {
        Assert.Equal("/", Go("/Account/LogOff"));
        Assert.DoesNotContain("in: admin", Go("/"));
    }

    [Fact]
    public void Register_SavesUserAndPicture_TakenNameBackToRegister()
    {
        var id = Add("UserProfile", "reg");
        // Columns in table order are Id, name, password, email and profilePic, followed by an
        // empty type.
        Assert.Equal(id + "|reg|reg|reg@x|reg.png|", site.Sql("select * from UserProfile where Id = ?1", id));
        Assert.True(File.Exists(site.Root + "/Files/reg.png"));
        // A name already taken sends the form back to Register, while a sign-up with no picture is
        // answered with Login.
        Assert.Equal("/Account/Register", Go("/Account/SignUp", "name=reg", "profilePic=@x.png"));
        Assert.Equal("/Account/Login", Go("/Account/SignUp", "name=nopic"));
    }

    [Fact]
    public void ContactMessage_StoresTheSessionUser()
    {
        var id = Add("UserProfile", "cat");
        Login("cat");
        Assert.Equal("/Home/Contact", Go("/Account/messageContact", "message=hi"));
        // The stored email is the logged-in user's, since the form sends only the message.
        Assert.Equal("cat@x|hi", site.Sql("select email, message from ContactTable where Uid = ?1", id));
    }

    [Fact]
    public void AdminView_ListsMessagesForAdminOnly_DelmsgDeletes()
    {
        // Inserts the row, then prints its new Id in the same call.
        var id = site.Sql("insert into ContactTable (message) values (?1); select max(Id) from ContactTable", "note");
        Go("/Account/LogOff");
        // When logged out, AdminView redirects home and delmsg must leave the row, which the admin
        // listing below then still shows.
        Assert.Equal("/", Go("/Admin/AdminView"));
        Go("/Account/delmsg/" + id);
        Login("admin");
        Assert.Contains("note", Go("/Admin/AdminView"));
        Assert.Equal("/Admin/AdminView", Go("/Account/delmsg/" + id));
        Gone(id, "ContactTable Id");
    }

    [Fact]
    public void AddedItem_IsListedAndFound()
    {
        var id = Add("ItemTable", "coat");
        Assert.Contains("coat d t 5 <img src=\"/Files/coat.png", Go("/Admin/ViewAllItems"));
        Assert.Contains("coat d t 5", Go("/Admin/Searchitem/" + id));
    }

    [Fact]
    public void Update_ChangesOnlyTheFieldsSent()
    {
        var id = Add("ItemTable", "hat");
        Assert.Equal("/Admin/AdminView", Go("/Admin/Update", "Id=" + id, "name=cap"));
        // Fields that are not sent keep their values, in the column order Id, name, description,
        // picturePath, type, price.
        Assert.Equal(id + "|cap|d|hat.png|t|5", site.Sql("select * from ItemTable where Id = ?1", id));
        Go("/Admin/Update", "Id=" + id, "picturePath=@cap.png");
        Assert.Equal("cap.png", site.Sql("select picturePath from ItemTable where Id = ?1", id));
    }

    [Fact]
    public void Delete_RemovesItemWithItsLinks()
    {
        var id = Add("ItemTable", "sock");
        var wishes = site.Sql("select count(*) from WishListTable", 0);
        site.Sql("insert into CartTable (itemId) values (?1); insert into WishListTable (ItemId) values (?1)", id);
        Assert.Equal("/Admin/AdminView", Go("/Admin/Delete/" + id));
        Gone(id, "ItemTable Id", "CartTable itemId");
        // An equal wish-list count means the ItemId row inserted above was removed along with the
        // item.
        Assert.Equal(wishes, site.Sql("select count(*) from WishListTable", 0));
    }

    [Fact]
    public void DeleteUser_RemovesCartWishListAndMessages()
    {
        var id = Add("UserProfile", "dan");
        Assert.Contains("dan dan@x", Go("/Admin/ViewAllUsers"));
        Assert.Contains("dan dan@x", Go("/Admin/SearchUser/" + id));
        // Three counts, one per line; equal output before and after shows that all three linked
        // rows were removed.
        const string rows = "select count(*) from CartTable; select count(*) from WishListTable; select count(*) from ContactTable";
        var before = site.Sql(rows, 0);
        site.Sql("insert into CartTable (userId) values (?1); insert into WishListTable (UserId) values (?1); insert into ContactTable (Uid) values (?1)", id);
        Assert.Equal("/Admin/AdminView", Go("/Admin/DeleteUser/" + id));
        Gone(id, "UserProfile Id");
        Assert.Equal(before, site.Sql(rows, 0));
    }

    [Fact]
    public void UnknownIds_GoToIdNotFound()
    {
        // Id 0 is taken as matching no row, so each action must redirect to IdNotFound.
        foreach (var action in new[] { "Delete", "Searchitem", "DeleteUser", "SearchUser" })
            Assert.Equal("/Admin/IdNotFound", Go("/Admin/" + action + "/0"));
        Assert.Equal("/Admin/IdNotFound", Go("/Admin/Update", "Id=0"));
        Assert.Contains("not found", Go("/Admin/IdNotFound"));
    }

    [Fact]
    public void OwnProfile_UpdatedThenDeleted()
    {
        var id = Add("UserProfile", "eve");
        Login("eve");
        // A user updating their own profile is sent to Login; the email changes but type stays
        // empty, so the posted type=Admin has no effect.
        Assert.Equal("/Account/Login", Go("/Admin/UpdateUser", "email=new@x", "type=Admin"));
        Assert.Equal(id + "|eve|eve|new@x|eve.png|", site.Sql("select * from UserProfile where Id = ?1", id));
        // A non-admin is sent home from the user list and from deleting another user, while
        // deleting their own profile leads to LogOff and removes the row.
        Assert.Equal("/", Go("/Admin/ViewAllUsers"));
        Assert.Equal("/", Go("/Admin/DeleteUserByOwn/" + Add("UserProfile", "fay")));
        Assert.Equal("/Account/LogOff", Go("/Admin/DeleteUserByOwn/" + id));
        Gone(id, "UserProfile Id");
    }
}
