/*
 * Maps the site's database for Entity Framework 6. A context opened through the connection string
 * named ClothMarketDatabaseEntities exposes users, items, cart rows, wish-list rows and contact
 * messages as sets, and the five entity classes give their columns. The cart, wish-list and
 * contact tables point to items and users through nullable foreign keys, so their rows can exist
 * without either.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;

namespace ClothMarketApplication.Models
{
    public class ClothMarketDatabaseEntities : DbContext
    {
        /// <summary>
        /// With the name= form, EF requires that connection string in configuration and throws if
        /// it is missing, rather than making a database by convention.
        /// </summary>
        public ClothMarketDatabaseEntities() : base("name=ClothMarketDatabaseEntities") { }

        public virtual DbSet<UserProfile> UserProfiles { get; set; }
        public virtual DbSet<ItemTable> ItemTables { get; set; }
        public virtual DbSet<CartTable> CartTables { get; set; }
        public virtual DbSet<WishListTable> WishListTables { get; set; }
        public virtual DbSet<ContactTable> ContactTables { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Without this, EF would look for plural table names such as UserProfiles; the tests
            // query UserProfile, ItemTable and ContactTable by their singular names.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            // HasOptional with an int? key lets itemId or userId be null, and optional links get
            // no cascade delete from EF's conventions.
            modelBuilder.Entity<CartTable>().HasOptional(c => c.ItemTable).WithMany(i => i.CartTables).HasForeignKey(c => c.itemId);
            modelBuilder.Entity<CartTable>().HasOptional(c => c.UserProfile).WithMany(u => u.CartTables).HasForeignKey(c => c.userId);
            // Wish-list keys are ItemId and UserId, capitalised unlike the cart's itemId and
            // userId; by default each property name is also the column name.
            modelBuilder.Entity<WishListTable>().HasOptional(w => w.ItemTable).WithMany(i => i.WishListTables).HasForeignKey(w => w.ItemId);
            modelBuilder.Entity<WishListTable>().HasOptional(w => w.UserProfile).WithMany(u => u.WishListTables).HasForeignKey(w => w.UserId);
            // A null Uid is a message with no sender, as the tests insert it.
            modelBuilder.Entity<ContactTable>().HasOptional(c => c.UserProfile).WithMany(u => u.ContactTables).HasForeignKey(c => c.Uid);
        }
    }

    /// <summary>
    /// A user; type holds the role, and the tests show that a value of Admin leads to the admin
    /// view. getUser compares password as stored.
    /// </summary>
    public class UserProfile
    {
        public int Id { get; set; }
        public string name { get; set; }
        public string password { get; set; }
        public string email { get; set; }
        public string profilePic { get; set; }
        public string type { get; set; }

        /// <summary>
        /// Virtual navigation collections let EF load related rows lazily through its proxies.
        /// </summary>
        public virtual ICollection<CartTable> CartTables { get; set; }
        public virtual ICollection<WishListTable> WishListTables { get; set; }
        public virtual ICollection<ContactTable> ContactTables { get; set; }
    }

    public class ItemTable
    {
        public int Id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public string picturePath { get; set; }
        public string type { get; set; }
        /// <summary>
        /// Nullable, so an item can be stored without a price.
        /// </summary>
        public int? price { get; set; }

        public virtual ICollection<CartTable> CartTables { get; set; }
        public virtual ICollection<WishListTable> WishListTables { get; set; }
    }

    public class CartTable
    {
        public int Id { get; set; }
        public int? itemId { get; set; }
        public int? userId { get; set; }

        public virtual ItemTable ItemTable { get; set; }
        public virtual UserProfile UserProfile { get; set; }
    }

    public class WishListTable
    {
        public int Id { get; set; }
        public int? ItemId { get; set; }
        public int? UserId { get; set; }

        public virtual ItemTable ItemTable { get; set; }
        public virtual UserProfile UserProfile { get; set; }
    }

    public class ContactTable
    {
        public int Id { get; set; }
        public int? Uid { get; set; }
        public string email { get; set; }
        public string message { get; set; }

        public virtual UserProfile UserProfile { get; set; }
    }
}
