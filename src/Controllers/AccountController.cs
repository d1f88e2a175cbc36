/*
 * Handles sign-in, sign-out, registration and contact messages. Most data access goes through the
 * injected IAccountRepository, but CheckUsername queries the database context directly. A
 * successful login stores the user's id, name, picture, email and type in Session. Later actions
 * read those keys: messageContact fills the sender from them, and delmsg deletes only when Utype
 * is Admin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using ClothMarketApplication.Models;
using System.IO;

namespace ClothMarketApplication.Controllers
{
    public class AccountController : Controller
    {
        IAccountRepository repository;
        public AccountController(IAccountRepository repository)
        {
            this.repository = repository;
        }

        public ActionResult Login(string returnUrl)
        {
            ViewBag.ReturnUrl = returnUrl;
            return View();
        }

        /// <summary>
        /// Reads Username from the request and returns JSON true if a profile with exactly that
        /// name exists and false if none does. SingleOrDefault throws if more than one profile has
        /// the name.
        /// </summary>
        public JsonResult CheckUsername()
        {

            ClothMarketDatabaseEntities db = new ClothMarketDatabaseEntities();
            var Username = Request["Username"];

            UserProfile usr = db.UserProfiles.Where(x => x.name == Username).SingleOrDefault();
            if (usr == null)
            {
                return Json(false, JsonRequestBehavior.AllowGet);
            }
            return Json(true, JsonRequestBehavior.AllowGet);
        }

        public ActionResult ValidateLogin(string username, string password)
        {
            UserProfile usr = repository.getUser(username, password);
            
            // Because usr is read inside the try, a null result from getUser throws here, and the
            // Register view is shown instead of signing in.
            try
            {
                Session["uid"] = usr.Id;
                Session["username"] = username;
                Session["propic"] = usr.profilePic;
                Session["Uemail"] = usr.email;
                Session["Utype"] = usr.type;
                
                if(usr.type == "Admin")
                {
                    return Redirect("/Admin/AdminView");
                }
                else
                {
                    return RedirectToAction("Index", "Home");
                }
            }
            catch (Exception)
            {
                return View("Register");
            }
        }

        public ActionResult LogOff()
        {
            Session.Clear();
            return RedirectToAction("Index", "Home");
        }

        public ActionResult Register()
        {
            return View();
        }
        public ActionResult SignUp(UserProfile u)
        {
            bool flg = true;
            List<UserProfile> allUser = repository.List();
            // If the posted name equals any stored user's name, the visitor is sent back to
            // Register and nothing is saved.
            foreach (var user in allUser)
            {
                if (user.name == u.name)
                {
                    flg = false;
                    return RedirectToAction("Register", "Account");
                }
            }
            if (flg)
            {
                // A non-null profilePic means a file was posted. The first uploaded file is saved
                // under ~/Files, and only its bare file name is stored on the profile.
                if (u.profilePic != null)
                {
                    var f = Request.Files[0];
                    string file = Path.GetFileName(f.FileName);
                    f.SaveAs(Server.MapPath("~/Files/" + file));
                    u.profilePic = file;
                }
                repository.AddUser(u);
                return RedirectToAction("Login", "Account");
            }

            return View();

        }

        public ActionResult messageContact(ContactTable obj)
        {
            // For a logged-in sender, the id and email come from Session and replace any posted
            // values. Anonymous messages keep what the form sent.
            if(Session["uid"] != null)
            {
                obj.Uid = (int)Session["uid"];
                obj.email = (string)Session["Uemail"];
            }
            repository.AddContact(obj);
            return RedirectToAction("Contact", "Home");
        }
        public ActionResult delmsg(int id)
        {
            if ((string)Session["Utype"] == "Admin")
            {
                repository.DeleteMessage(id);
            }
            return RedirectToAction("AdminView", "Admin");
        }
    }
}
