/*
 * Serves the home and contact pages, each by rendering its default view with no model.
 */
using System.Web.Mvc;

namespace ClothMarketApplication.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult Contact()
        {
            return View();
        }
    }
}
