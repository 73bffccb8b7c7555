/*
 * Builds display strings that summarize a list of Evidenciascargada: how many have a file URL, and
 * what share of the overdue items is authorized, or authorized on time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SGI2;
using SGI2.Models;

public static class EstadisticasHelper
{
    public static string TotalCargados(this List<Evidenciascargada> evidencias)
    {
        var cargados = evidencias.Where(x => !string.IsNullOrWhiteSpace(x.Url)).Count();
        var total = evidencias.Count();

        return string.Format("{0} de {1}", cargados, total);
    }

    public static string PorcentajeAutorizado(this List<Evidenciascargada> evidencias)
    {
        // Only items scheduled before today count, so one due today is not yet overdue. With none,
        // the text is returned instead of dividing by zero.
        var fechavenc = evidencias.Where(x => x.FechaProgramada.Date < DateTime.Now.Date);
        if (fechavenc.Count() == 0)
            return "No vencidos";

        var autorizados = fechavenc.Where(x => x.Estado == Estados.Autorizado).Count();
        // For example, 3 authorized out of 4 overdue gives 0.75, which the P format shows as a
        // percentage in the current culture.
        var porcentaje = ((double)autorizados / fechavenc.Count());

        return porcentaje.ToString("P");
    }

    public static string PorcentajeCumplimiento(this List<Evidenciascargada> evidencias)
    {
        var fechavenc = evidencias.Where(x => x.FechaProgramada.Date < DateTime.Now.Date);
        if (fechavenc.Count() == 0)
            return "No vencidos";

        var autorizados = fechavenc.Where(x => 
                          x.Estado == Estados.Autorizado &&
                          x.Evidenciahistorials.Where(b => b.Estado == Estados.PorRevisar).Select(c => c.Fecha).FirstOrDefault() <= x.FechaProgramada
                          ).Count();
        var porcentaje = ((double)autorizados / fechavenc.Count());

        return porcentaje.ToString("P");
    }

}
