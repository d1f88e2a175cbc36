/*
 * Gives administrators pages to list contact messages, to add, change, find and delete items, and
 * to list, find and delete users, all through one database context per controller instance.
 * OnActionExecuting runs before every action and sends non-admins home, except for three
 * self-service actions that check the session themselves. Most lookups by id use First, which
 * throws when nothing matches, and most actions turn that into a redirect to IdNotFound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using ClothMarketApplication.Models;
using System.IO;
using System.Data;
using System.Data.Entity;

namespace ClothMarketApplication.Controllers
{
    public class AdminController : Controller
    {
        ClothMarketDatabaseEntities db = new ClothMarketDatabaseEntities();

        protected override void OnActionExecuting(ActionExecutingContext c)
        {
            // Split with no arguments splits on whitespace, which yields the three action names
            // allowed without the Admin type. Setting c.Result skips the action and returns the
            // redirect instead.
            if ((string)Session["Utype"] != "Admin" && !"UpdateUserView UpdateUser DeleteUserByOwn".Split().Contains(c.ActionDescriptor.ActionName))
            {
                c.Result = RedirectToAction("Index", "Home");
            }
        }

        public ActionResult AdminView()
        {

            if ((string)Session["Utype"] == "Admin")
            {
                return View(db.ContactTables.ToList());
            }
            else
            {
                return RedirectToAction("Index", "Home");
            }
            
        }
        public ActionResult IdNotFound()
        {
            return View();
        }

        public ActionResult AddItemsView()
        {
            return View();
        }
        public ActionResult Add(ItemTable obj)
        {
            Session["ItmPrice"] = obj.price;
            // A non-null picturePath means a file was posted. The first uploaded file is saved
            // under ~/Files, and picturePath is replaced by its bare file name.
            if (obj.picturePath != null)
            {
                var f = Request.Files[0];
                string fileName = Path.GetFileName(f.FileName);
                f.SaveAs(Server.MapPath("~/Files/" + fileName));
                obj.picturePath = fileName;
            }
            db.ItemTables.Add(obj);
            db.SaveChanges();
            return RedirectToAction("AdminView");

        }

        public ActionResult DeleteItemsView()
        {
            return View();
        }
        public ActionResult Delete(int id)
        {
            // Any failure, including an id with no matching item, redirects to IdNotFound without
            // saving.
            try
            {
                ItemTable obj = db.ItemTables.Where(x => x.Id == id).First();
                // Wish list and cart rows for the item are removed from the item's collections and
                // from their sets before the item itself, so no row still refers to it. The ToList
                // copies let the loops remove entries while iterating.
                List<CartTable> cartitemlst = obj.CartTables.ToList();
                List<WishListTable> wishlist = obj.WishListTables.ToList();
                foreach (var itm in wishlist)
                {
                    if (itm.ItemId == id && itm.ItemId != null)
                    {
                        obj.WishListTables.Remove(itm);
                        db.WishListTables.Remove(itm);
                    }
                }
                foreach (var itm in cartitemlst)
                {
                    if (itm.itemId == id && itm.itemId != null)
                    {
                        obj.CartTables.Remove(itm);
                        db.CartTables.Remove(itm);
                    }
                }
                db.ItemTables.Remove(obj);
                db.SaveChanges();
                return RedirectToAction("AdminView");
            }
            catch (Exception)
            {
                return RedirectToAction("IdNotFound");
            }

        }

        public ActionResult UpdateItemsView()
        {
            return View();
        }
        public ActionResult Update(ItemTable u)
        {
            try
            {
                ItemTable obj = db.ItemTables.Where(x => x.Id == u.Id).First();
                // Only posted values replace stored ones. For example, a form with just Id and
                // price changes only the price.
                if (u.name != null)
                {
                    obj.name = u.name;
                }
                if (u.description != null)
                {
                    obj.description = u.description;
                }
                if (u.picturePath != null)
                {
                    var f = Request.Files[0];
                    string file = Path.GetFileName(f.FileName);
                    f.SaveAs(Server.MapPath("~/Files/" + file));
                    obj.picturePath = file;
                }
                if (u.type != null)
                {
                    obj.type = u.type;
                }
                if (u.price != null)
                {
                    obj.price = u.price;
                }
                // Marking the entity Modified makes SaveChanges write all of its columns.
                db.Entry(obj).State = EntityState.Modified;
                db.SaveChanges();
                return RedirectToAction("AdminView");
            }
            catch (Exception)
            {
                return RedirectToAction("IdNotFound");
            }
        }

        public ActionResult ViewAllItems()
        {
            ViewBag.itemsTable = db.ItemTables;
            return View();
        }

        public ActionResult DeleteUserView()
        {
            return View();
        }
        //In this Delete user as admin
        public ActionResult DeleteUser(int id)
        {
            try
            {
                // Removes the user's wish list, cart and contact rows the same way Delete does,
                // then the profile, all in one SaveChanges. An unknown id or any other failure
                // redirects to IdNotFound.
                UserProfile obj = db.UserProfiles.Where(x => x.Id == id).First();
                List<CartTable> cartitemlst = obj.CartTables.ToList();
                List<WishListTable> wishlist = obj.WishListTables.ToList();
                List<ContactTable> messages = obj.ContactTables.ToList();
                foreach (var itm in wishlist)
                {
                    if (itm.UserId == id && itm.UserId != null)
                    {
                        obj.WishListTables.Remove(itm);
                        db.WishListTables.Remove(itm);
                    }
                }
                foreach (var itm in cartitemlst)
                {
                    if (itm.userId == id && itm.userId != null)
                    {
                        obj.CartTables.Remove(itm);
                        db.CartTables.Remove(itm);
                    }
                }
                foreach (var itm in messages)
                {
                    if (itm.Uid == id && itm.Uid != null)
                    {
                        obj.ContactTables.Remove(itm);
                        db.ContactTables.Remove(itm);
                    }
                }
                db.UserProfiles.Remove(obj);
                db.SaveChanges();
                return RedirectToAction("AdminView");
            }
            catch (Exception)
            {
                return RedirectToAction("IdNotFound");
            }

        }
        //This delete user by their own
        public ActionResult DeleteUserByOwn(int id)
        {
            // int.Equals(object) is true only for a boxed int with the same value. For example, id
            // 7 passes when the session uid is 7, but not when it is 8 or missing.
            if (!id.Equals(Session["uid"]))
            {
                return RedirectToAction("Index", "Home");
            }
            // There is no try block here, so an exception such as an unknown id propagates out of
            // the action instead of redirecting to IdNotFound.
            UserProfile obj = db.UserProfiles.Where(x => x.Id == id).First();
            List<CartTable> cartitemlst = obj.CartTables.ToList();
            List<WishListTable> wishlist = obj.WishListTables.ToList();
            List<ContactTable> messages = obj.ContactTables.ToList();
            foreach (var itm in wishlist)
            {
                if (itm.UserId == id && itm.UserId != null)
                {
                    obj.WishListTables.Remove(itm);
                    db.WishListTables.Remove(itm);
                }
            }
            foreach (var itm in cartitemlst)
            {
                if (itm.userId == id && itm.userId != null)
                {
                    obj.CartTables.Remove(itm);
                    db.CartTables.Remove(itm);
                }
            }
            foreach (var itm in messages)
            {
                if (itm.Uid == id && itm.Uid != null)
                {
                    obj.ContactTables.Remove(itm);
                    db.ContactTables.Remove(itm);
                }
            }
            db.UserProfiles.Remove(obj);
            db.SaveChanges();
            // LogOff clears the session of the deleted user.
            return RedirectToAction("LogOff", "Account");

        }

        public ActionResult ViewAllUsers()
        {
            ViewBag.viewUsers = db.UserProfiles;
            return View();
        }

        public ActionResult SearchItemView()
        {
            return View();
        }
        public ActionResult Searchitem(int id)
        {
            try
            {
                // A match is passed to the view as ViewBag.Srchitem. No match makes First throw,
                // which leads to IdNotFound.
                ItemTable obj = db.ItemTables.Where(x => x.Id == id).First();
                ViewBag.Srchitem = obj;
                return View();
            }
            catch (Exception)
            {
                return RedirectToAction("IdNotFound");
            }
        }

        public ActionResult SearchUserView()
        {
            return View();
        }
        public ActionResult SearchUser(int id)
        {
            try
            {
                UserProfile obj = db.UserProfiles.Where(x => x.Id == id).First();
                ViewBag.SrchUser = obj;
                return View();
            }
            catch (Exception)
            {
                return RedirectToAction("IdNotFound");
            }

        }
        public ActionResult UpdateUserView()
        {
            return View();
        }

        //update method
        public ActionResult UpdateUser([Bind(Exclude = "type")] UserProfile u)
        {
            // Requires a logged-in session, because unboxing a missing uid throws. The profile
            // edited is always the session's own, whatever Id is posted. Because type is excluded
            // from binding, u.type is not filled from the form.
            int id = (int)Session["uid"];
            UserProfile obj = db.UserProfiles.Where(x => x.Id == id).First();
            // Null fields keep their stored values. A posted picture is saved under ~/Files by its
            // bare name, as in SignUp.
            if (u.name != null)
            {
                obj.name = u.name;
            }
            if (u.email != null)
            {
                obj.email = u.email;
            }
            if (u.profilePic != null)
            {
                var f = Request.Files[0];
                string file = Path.GetFileName(f.FileName);
                f.SaveAs(Server.MapPath("~/Files/" + file));
                obj.profilePic = file;
            }
            if (u.type != null)
            {
                obj.type = u.type;
            }
            if (u.password != null)
            {
                obj.password = u.password;
            }

            db.Entry(obj).State = EntityState.Modified;
            db.SaveChanges();
            // Session values such as username and Uemail are not refreshed here and keep the old
            // values until the next login.
            return RedirectToAction("Login", "Account");
        }


    }
}
