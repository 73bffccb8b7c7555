/*
 * Copies error texts into a ModelStateDictionary under the empty key, so they are model-level
 * errors rather than field-level ones.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;
using System.Collections.Generic;

public static class Extension
{
    public static void AddModelErrorList(this ModelStateDictionary model, List<string> errores)
    {
        if (errores == null)
            return;
        foreach (var error in errores)
        {
            model.AddModelError(string.Empty, error);
        }

    }

    public static void AddModelError(this ModelStateDictionary model, System.Exception ex)
    {
        if (ex == null)
            return;
        model.AddModelError(string.Empty, ex.Message);
        // Only one level of inner exception is added. Deeper ones are dropped.
        if (ex.InnerException != null)
            model.AddModelError(string.Empty, ex.InnerException.Message);
    }
}
