/*
 * Static helpers classify hierarchy NodeType values and build server URLs from them. Four
 * predicates test a type against fixed sets. The two URL builders append a path chosen by type to
 * a server string and return that string unchanged for types they have no path for. GetUrlServer
 * aligns a server's scheme with a DTOWebInfo and appends its port. The report check combines the
 * node type, a platform PDF capability and a server version query, in a blocking form and an async
 * form.
 */
using System;
using System.Threading.Tasks;
using SellaNor.Enums;
using BelroFen.Managers;
using BelroFen.Platform;
using Xamarin.Forms;
using SellaNor.WebAPI.Basic.DTOs.InfoRequest;

namespace BelroFen.Helpers
{
    public class WebPartHelper
    {
        /// <summary>
        /// True for node types the app can open as a document, and for folders, signal groups and
        /// assets, which the hierarchy keeps. Every other type, such as data files, gives false.
        /// </summary>
        public static bool IsDocumentValid(NodeType type)
        {
            switch (type)
            {
                case NodeType.NodoTipoDocMapa:
                case NodeType.NodoTipoDocFormGrafica:
                case NodeType.NodoTipoDocGraficaAgrupada:

                case NodeType.NodoTipoDocGraficaPrediccion:
                case NodeType.NodoTipoDocGraficaDispersion:
                case NodeType.NodoTipoDocGraficaComparacion:
                case NodeType.NodoTipoDocGraficaCorrelacion:
                case NodeType.NodoTipoDocCuadroMandos:
                case NodeType.NodoTipoDocBPM:
                case NodeType.NodoTipoDocWiki:
                case NodeType.NodeTipoDocSvg:
                case NodeType.NodoTipoDocInformes:
                case NodeType.NodoTipoDocCAlarma:
                case NodeType.NodoTipoDocAlarmas:
                case NodeType.NodoTipoDocMomentoClave:
                case NodeType.NodoTipoDocCarpeta:
                case NodeType.Signal_Agrupation:
                case NodeType.Leaf_type_Asset:
                    // NodoTipoDocCuadroMandos, NodoTipoDocCAlarma, NodoTipoDocAlarmas,
                    // NodoTipoDocMomentoClave, NodoTipoDocCarpeta, Signal_Agrupation and
                    // Leaf_type_Asset are accepted here but not by IsDocumentWebPart.
                    return true;
            }
            return false;
        }


        /// <summary>
        /// Eleven types pass: NodoTipoDocMapa, NodeTipoDocSvg, NodoTipoDocWiki, NodoTipoDocBPM,
        /// NodoTipoDocInformes, NodoTipoDocFormGrafica and the five NodoTipoDocGrafica* types; each
        /// has its own path in GetUrlDocument.
        /// </summary>
        public static bool IsDocumentWebPart(NodeType type)
        {
            switch (type)
            {
                case NodeType.NodoTipoDocFormGrafica:
                case NodeType.NodoTipoDocGraficaDispersion:
                case NodeType.NodoTipoDocGraficaCorrelacion:
                case NodeType.NodoTipoDocGraficaComparacion:
                case NodeType.NodoTipoDocGraficaAgrupada:
                case NodeType.NodoTipoDocGraficaPrediccion:
                case NodeType.NodoTipoDocMapa:
                case NodeType.NodeTipoDocSvg:
                case NodeType.NodoTipoDocWiki:
                case NodeType.NodoTipoDocBPM:
                case NodeType.NodoTipoDocInformes:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Seven types pass: NodeTipoDocSvg, NodoTipoDocFormGrafica and the five
        /// NodoTipoDocGrafica* types, so all seven get the same answer from this check.
        /// </summary>
        public static bool IsDocumentSvg(NodeType type)
        {
            switch (type)
            {
                case NodeType.NodeTipoDocSvg:
                case NodeType.NodoTipoDocFormGrafica:
                case NodeType.NodoTipoDocGraficaAgrupada:
                case NodeType.NodoTipoDocGraficaPrediccion:
                case NodeType.NodoTipoDocGraficaDispersion:
                case NodeType.NodoTipoDocGraficaComparacion:
                case NodeType.NodoTipoDocGraficaCorrelacion:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Eight types pass: NodoTipoDocMapa, NodoTipoDocWiki, NodoTipoDocFormGrafica and the five
        /// NodoTipoDocGrafica* types. GetUrlThumbnail has a folder for each of them except
        /// NodoTipoDocWiki, for which it returns the server string unchanged.
        /// </summary>
        public static bool DocumentHasThumbnail(NodeType type)
        {
            return (
                type == NodeType.NodoTipoDocMapa ||
                type == NodeType.NodoTipoDocFormGrafica ||
                type == NodeType.NodoTipoDocGraficaAgrupada ||
                type == NodeType.NodoTipoDocGraficaPrediccion ||
                type == NodeType.NodoTipoDocGraficaDispersion ||
                type == NodeType.NodoTipoDocGraficaComparacion||
                type == NodeType.NodoTipoDocGraficaCorrelacion||
                type == NodeType.NodoTipoDocWiki
            );
        }

        /// <summary>
        /// Uses the non-permalink form, so the Grafica types end with their IdHierarchy= or
        /// idJerarquia= parameter.
        /// </summary>
        public static string GetUrlDocument(string server, NodeType type)
        {
            return GetUrlDocument(server, type, false);
        }

        public static string GetUrlDocument(string server, NodeType type, bool isGraphPermalink)
        {
            // Each path added below ends with a query parameter name and "=", ready for an id
            // value. Example: server S with NodoTipoDocWiki gives S + "/Wiki/Wiki/Index?Id=".
            var res = server;
            switch (type)
            {
                case NodeType.NodeTipoDocSvg:
                    res += "/Synoptic/Viewer/Index?Id=";
                    break;
                case NodeType.NodoTipoDocMapa:
                    res += "/Maps/Map/Index?Id=";
                    break;
                case NodeType.NodoTipoDocFormGrafica:
                    // NodoTipoDocFormGrafica uses IdGraph for a permalink and IdHierarchy
                    // otherwise; the five Grafica types below switch between IdGrafica and
                    // idJerarquia in the same way.
                    res += "/GraphTrend/Trend/Index?" + (isGraphPermalink ? "IdGraph=" : "IdHierarchy=");
                    break;
                case NodeType.NodoTipoDocGraficaAgrupada:
                    res += "/GraphGrouped/GraphGrouped/Index?" + (isGraphPermalink ? "IdGrafica=" : "idJerarquia=");
                    break;
                case NodeType.NodoTipoDocGraficaPrediccion:
                    res += "/GraphPrediccion/Prediccion/Index?" + (isGraphPermalink ? "IdGrafica=" : "idJerarquia=");
                    break;
                case NodeType.NodoTipoDocGraficaDispersion:
                    res += "/GraphDispersion/GraficaDispersion/Index?" + (isGraphPermalink ? "IdGrafica=" : "idJerarquia=");
                    break;
                case NodeType.NodoTipoDocGraficaComparacion:
                    res += "/GraphComparacion/Comparacion/Index?" + (isGraphPermalink ? "IdGrafica=" : "idJerarquia=");
                    break;
                case NodeType.NodoTipoDocGraficaCorrelacion:
                    res += "/GraphCorrelacion/GraphCorrelacion/Index?" + (isGraphPermalink ? "IdGrafica=" : "idJerarquia=");
                    break;
                case NodeType.NodoTipoDocBPM:
                    res += "/BPM/BPM/Index?Id=";
                    break;
                case NodeType.NodoTipoDocWiki:
                    res += "/Wiki/Wiki/Index?Id=";
                    break;
                case NodeType.NodoTipoDocInformes:
                    res += "/Reports/Report/Index?Id=";
                    break;
                // This and every later case that only breaks, plus any type not listed
                // (NodoTipoDocAlarmas among them), return the server string with no path.
                // NodoTipoDocCAlarma is the one type below that gets a path.
                case NodeType.NodoTipoDocCuadroMandos:
                    break;
                case NodeType.NodoTipoDocCarpeta:
                    break;
                case NodeType.NodoTipoDocFicheroDatos:
                    break;
                case NodeType.NodoTipoDocMedidasParametros:
                    break;
                case NodeType.NodoTipoDocCAlarma:
                    res += "/Alarms/Alarms/Index?Id=";
                    break;
                case NodeType.NodoTipoDocUnidadPlanta:
                    break;
                case NodeType.NodoTipoDocEAG:
                    break;
                case NodeType.NodoTipoDocMecanismo:
                    break;
                case NodeType.NodoTipoDocElementoConPDA:
                    break;
                case NodeType.NodoTipoDocTitleBlock:
                    break;
                case NodeType.NodoTipoDocRutaInspeccion:
                    break;
                case NodeType.NodoTipoDocAyudaDefColumna:
                    break;
                case NodeType.NodoTipoDocFicheroDefinicionImportacion:
                    break;
                case NodeType.NodoTipoDocMomentoClave:
                    break;
                default:
                    break;
            }
            return res;
        }

        /// <summary>
        /// The int is cast to NodeType with no range check; a value with no matching case returns
        /// the server string unchanged.
        /// </summary>
        public static string GetUrlThumbnail(string server, int typeAsInt, string nombre)
        {
            var res = server;
            var type = (NodeType)typeAsInt;
            // Spaces become underscores, so "a b.png" gives "a_b.png"; no other character is
            // changed, and a null name throws here.
            nombre = nombre.Replace(" ", "_");
            switch (type)
            {
                case NodeType.NodoTipoDocMapa:
                    res += "/Content/DOCUMENTOS/Mapas/Temp/" + nombre;
                    break;
                case NodeType.NodoTipoDocBPM:
                    res += "/Content/DOCUMENTOS/Procesos/Temp/" + nombre;
                    break;
                // All six Grafica types share the Graphs/Temp folder; only NodoTipoDocMapa and
                // NodoTipoDocBPM have folders of their own.
                case NodeType.NodoTipoDocFormGrafica:
                case NodeType.NodoTipoDocGraficaAgrupada:
                case NodeType.NodoTipoDocGraficaCorrelacion:
                case NodeType.NodoTipoDocGraficaDispersion:
                case NodeType.NodoTipoDocGraficaPrediccion:
                case NodeType.NodoTipoDocGraficaComparacion:
                    res += "/Content/DOCUMENTOS/Graphs/Temp/" + nombre;
                    break;
            }

            return res;
        }

        public static bool CanViewAndIsReport(NodeType type)
        {
            // Starts as true, so if the query times out the value counts as version 21 and the
            // method returns false.
            var isVersion21 = true;
            // Runs the version query on the thread pool and blocks the caller for at most 5000
            // milliseconds. Wait's false result on timeout is ignored, and a fault in IsVersion21
            // is rethrown here as an AggregateException.
            Task.Run(async () => { isVersion21 = await VersionManager.IsVersion21(); }).Wait(5000);

            // The PDF capability is queried only for NodoTipoDocInformes, but the version query
            // above has already run for every type.
            return (type == NodeType.NodoTipoDocInformes &&
                    DependencyService.Get<IPlatformFeatures>().IsCompatibleWithPDF() &&
                    !isVersion21);
        }

        /// <summary>
        /// Follows the same rule as CanViewAndIsReport but awaits the version query with no time
        /// limit. An exception from IsVersion21 reaches the awaiting caller directly.
        /// </summary>
        public static async Task<bool> CanViewAndIsReportAsync(NodeType type)
        {
            var isVersion21 = await VersionManager.IsVersion21();

            return (type == NodeType.NodoTipoDocInformes &&
                    DependencyService.Get<IPlatformFeatures>().IsCompatibleWithPDF() &&
                    !isVersion21);
        }

        public static string GetUrlServer(string server, DTOWebInfo webInfo)
        {
            // Only the exact lower-case string "https" selects this branch; any other Scheme,
            // including "HTTPS" or null, sends the server to http.
            if (webInfo.Scheme == "https")
            {
                // StartsWith is case-sensitive, so a server with no scheme or an upper-case one
                // keeps its text unchanged.
                if(server.StartsWith("http://")) { 
                    server = server.Replace("http://", "https://");
                }
            }
            else
            {
                if(server.StartsWith("https://")) { 
                    server = server.Replace("https://", "http://");
                }
            }

            // The port is appended directly: server S with Port 8080 gives S + ":8080". S must
            // therefore end at the host name, with no path or trailing slash.
            return server + ":" + webInfo.Port;
        }

    }
}
