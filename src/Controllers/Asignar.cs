/*
 * Serves the Asignar index page by rendering its default view.
 */
using Microsoft.AspNetCore.Mvc;
using System;

namespace SGI2.Controllers
{
    public class Asignar : Controller
    {
        public IActionResult Index()
        {
            return View();
        }
    }
}
