using System;

namespace BelroFen.Platform
{
    // Clase auxiliar para el paso de datos entre PCL y C#.iOS - Version IOSManaged
    public static class DataPCL
    {
        /// <summary>
        /// Mutable static fields shared by the whole process; whoever sets them last wins, and
        /// readers see whatever was set last.
        /// </summary>
        public static int IdUsuario;
        public static string Server;
        public static string Token;
    }
}
