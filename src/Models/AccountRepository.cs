/*
 * Reads and writes user profiles and contact messages through one Entity Framework context held
 * per repository instance. Queries return entities straight from that context, while each write
 * adds or removes one row and saves at once.
 */
using System.Collections.Generic;
using System.Linq;

namespace ClothMarketApplication.Models
{
    public interface IAccountRepository
    {
        UserProfile getUser(string username, string password);
        List<UserProfile> List();
        void AddUser(UserProfile u);
        void AddContact(ContactTable c);
        void DeleteMessage(int id);
    }

    public class AccountRepository : IAccountRepository
    {
        ClothMarketDatabaseEntities db = new ClothMarketDatabaseEntities();

        public UserProfile getUser(string username, string password)
        {
            // Name and password must both match exactly as stored; with no match this gives null,
            // and if several rows match, the first the query yields is returned.
            return db.UserProfiles.Where(x => x.name == username && x.password == password).FirstOrDefault();
        }

        public List<UserProfile> List()
        {
            return db.UserProfiles.ToList();
        }

        public void AddUser(UserProfile u)
        {
            db.UserProfiles.Add(u);
            db.SaveChanges();
        }

        public void AddContact(ContactTable c)
        {
            db.ContactTables.Add(c);
            db.SaveChanges();
        }

        public void DeleteMessage(int id)
        {
            // Find gives null for an id with no row, and Remove throws on null, so deleting a
            // missing message fails before anything is saved.
            db.ContactTables.Remove(db.ContactTables.Find(id));
            db.SaveChanges();
        }
    }
}
