using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Point.MVC6.Controllers
{
    // The phone's start page, where Login1 and Logout1 lead.
    public class MobileController : Controller
    {
        public IActionResult Index()
        {
            if (!HttpContext.Session.GetInt32("USE_LOGIN_KEY").HasValue)
                return RedirectToAction("Login1", "Account");
            return View();
        }
    }
}
