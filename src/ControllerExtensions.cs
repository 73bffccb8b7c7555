using System.IO;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

/// <summary>
/// Renders a Razor view to a string from inside a controller action.
/// </summary>
public static class ControllerExtensions
{

    /// <summary>
    /// Renderiza una vista y obtiene su contenido en texto.
    /// </summary>
    /// <param name="controller">Controlador o instancia de clase Controller</param>
    /// <param name="viewName">Nombre de la vista, si esta vacio obtendrá el nombre de la acción actual</param>
    /// <param name="model">Modelo de datos para la vista.</param>
    /// <param name="partial">Booleano que indica si es una vista parcial o no</param>
    public static async Task<string> RenderViewAsync(this Controller controller, string viewName, object model, bool partial = false)
    {
        // A null or empty view name falls back to the name of the current action.
        if (string.IsNullOrEmpty(viewName))
            viewName = controller.ControllerContext.ActionDescriptor.ActionName;

        // This sets the model on the controller's own ViewData, so it also becomes the model of
        // anything rendered later from this controller in the same request.
        controller.ViewData.Model = model;

        using (var writer = new StringWriter())
        {
            var viewEngine = controller.HttpContext.RequestServices.GetService(typeof(ICompositeViewEngine)) as ICompositeViewEngine;
            // The third argument is isMainPage. A full view is looked up as a main page so
            // _ViewStart and its layout apply; a partial is not.
            ViewEngineResult viewResult = viewEngine.FindView(controller.ControllerContext, viewName, !partial);

            // A missing view does not throw. The caller gets this message as the result string.
            if (!viewResult.Success)
                return "A view with the name " + viewName + " could not be found";

            ViewContext viewContext = new ViewContext(
                controller.ControllerContext,
                viewResult.View,
                controller.ViewData,
                controller.TempData,
                writer,
                new HtmlHelperOptions());

            // Output goes into writer, which is read only after rendering has completed.
            await viewResult.View.RenderAsync(viewContext);

            return writer.GetStringBuilder().ToString();
        }
    }

    /// <summary>
    /// Renderiza una vista y obtiene su contenido en texto.
    /// </summary>
    /// <param name="controller">Controlador o instancia de clase Controller</param>
    /// <param name="controllerName">Nombre de la carpeta del controlador donde se busca la vista</param>
    /// <param name="viewName">Nombre de la vista, si esta vacio obtendrá el nombre de la acción actual</param>
    /// <param name="model">Modelo de datos para la vista.</param>
    /// <param name="partial">Booleano que indica si es una vista parcial o no</param>
    public static async Task<string> RenderViewAsync(this Controller controller, string controllerName, string viewName, object model, bool partial = false)
    {
        if (string.IsNullOrEmpty(viewName))
            viewName = controller.ControllerContext.ActionDescriptor.ActionName;

        controller.ViewData.Model = model;

        using (var writer = new StringWriter())
        {
            var viewEngine = controller.HttpContext.RequestServices.GetService(typeof(ICompositeViewEngine)) as ICompositeViewEngine;
            // The folder and name are joined with a slash, e.g. "Reportes" and "Detalle" give
            // "Reportes/Detalle". The message below reports only viewName.
            ViewEngineResult viewResult = viewEngine.FindView(controller.ControllerContext, controllerName + "/"  + viewName, !partial);

            if (!viewResult.Success)
                return "A view with the name " + viewName + " could not be found";

            ViewContext viewContext = new ViewContext(
                controller.ControllerContext,
                viewResult.View,
                controller.ViewData,
                controller.TempData,
                writer,
                new HtmlHelperOptions());

            await viewResult.View.RenderAsync(viewContext);

            return writer.GetStringBuilder().ToString();
        }
    }

}
