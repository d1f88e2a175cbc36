CREATE TABLE UserProfile (Id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT, password TEXT, email TEXT, profilePic TEXT, type TEXT);
CREATE TABLE ItemTable (Id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT, description TEXT, picturePath TEXT, type TEXT, price INTEGER);
CREATE TABLE CartTable (Id INTEGER PRIMARY KEY AUTOINCREMENT, itemId INTEGER REFERENCES ItemTable (Id), userId INTEGER REFERENCES UserProfile (Id));
CREATE TABLE WishListTable (Id INTEGER PRIMARY KEY AUTOINCREMENT, ItemId INTEGER REFERENCES ItemTable (Id), UserId INTEGER REFERENCES UserProfile (Id));
CREATE TABLE ContactTable (Id INTEGER PRIMARY KEY AUTOINCREMENT, Uid INTEGER REFERENCES UserProfile (Id), email TEXT, message TEXT);
-- The admin account: ValidateLogin sends admin/admin to AdminView, which lets in type Admin.
INSERT INTO UserProfile (name, password, type) VALUES ('admin', 'admin', 'Admin');
