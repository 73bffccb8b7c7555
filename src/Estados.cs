/*
 * Holds the fixed state strings that evidence Estado values are compared against, for example in
 * EstadisticasHelper.
 */
namespace SGI2
{
    public static class Estados
    {
        public static string PorCargar => "Por cargar";
        public static string Autorizado { get; private set; } = "Autorizado";

        public static string NoAutorizado { get; private set; } = "No autorizado";
        public static string PorRevisar { get; private set; } = "Por revisar";

    }
}
