using System;

namespace BelroFen.Platform
{
    /// <summary>
    /// Platform services resolved per platform; each implementation must cover every member,
    /// including Siri members on platforms that lack Siri.
    /// </summary>
    public interface IPlatformFeatures
    {
        // Minimiza la actual aplicacion
        void MinimizeApp();

        // Cierra la actual aplicacion
        void CloseApp();

        // Suscribe a pushes
        void PushSubscribe();

        // Desuscribe a pushes
        void PushUnsubscribe();

        // Borrado de las notificaciones recibidas sobre almacenamiento local
        void DeleteNotifications();

        // Escribe un log de una excepción con la criticidad de sus parámetro
        void WriteLogException(Exception ex, CustomLogPriority priority = CustomLogPriority.Error);

        // Escribe un log de un mensaje con la criticidad de su parametro
        void WriteLog(string msg, CustomLogPriority priority);

        // Obtiene la altura de la pantalla actual
        int GetScreenHeight();

        // Obtiene la anchura de la pantalla actual
        int GetScreenWidth();

        // Obtiene el path base de la URL de la aplicación
        string GetBaseURL();

        // Limpieza de la cache en disco de la aplicación
        void ClearCache();

        void GoToDocumentsPage();

        void GoToReportsPage();

        /// <summary>
        /// Returns whether a thumbnail is already available for the given uri.
        /// </summary>
        bool ExistsThumbnail(string uri);

        bool IsCompatibleWithPDF();

        /// <summary>
        /// Returns the version as a web API DTO, unlike GetCompleteVersion, which returns a plain
        /// string.
        /// </summary>
        SellaNor.WebAPI.Basic.DTOs.InfoRequest.DTOVersionInfo GetVersion();

        // Obtiene la versión completa de la aplicación
        string GetCompleteVersion();

        // Comprueba si la versión mayor instalada en el dispositivo es posterior o igual a la indicada
        bool CheckSystemVersion(int major);

        /// <summary>
        /// Toggles acceptance of the given server's invalid certificates for later requests;
        /// callers should restore false once done.
        /// </summary>
        void TrustInvalidCertificate(bool trust, string server = null);

        /// <summary>
        /// Registra una accion en siri
        /// </summary>
        /// <param name="searchText">Cadena de texto de la búsqueda (alias)</param>
        /// <param name="searchSuggestionText">Cadena de búsqueda mostrada en la sugerencia (descripción)</param>
        void DonateSearchInteraction(string searchText, string searchSuggestionText);

        /// <summary>
        /// Elimina una lista de acciones de siri
        /// </summary>
        /// <param name="searchTexts">Lista de alias de sugerencias a borrar</param>
        void RemoveSearchInteraction(string[] searchTexts);

        /// <summary>
        /// Elimina una acción de siri
        /// </summary>
        /// <param name="searchText">Cadena de texto de la búsqueda (alias)</param>
        void RemoveSearchInteraction(string searchText);

        /// <summary>
        /// Registra una acción de abrir documentos en siri
        /// </summary>
        /// <param name="id">Identificador del documento</param>
        /// <param name="title">Título de el documento</param>
        /// <param name="documentType">String del tipo de documento</param>
        /// <param name="stringOpen">Texto representativo del documento</param>
        void DonateOpenDocumentInteraction(string id, string title, string documentType, string stringOpen);

        /// <summary>
        /// Añadir shortcut a Siri
        /// </summary>
        /// <param name="searchText">Cadena de texto de la búsqueda (alias)</param>
        /// <param name="searchSuggestionText">Cadena de búsqueda mostrada en la sugerencia (descripción)</param>
        System.Threading.Tasks.Task AddToSiriSearchInteraction(string searchText, string searchSuggestionText);

        /// <summary>
        /// Añadir shortcut para atajos de apertura de documentos
        /// </summary>
        /// <param name="id">Identificador del documento</param>
        /// <param name="title">Título de el documento</param>
        /// <param name="documentType">String del tipo de documento</param>
        /// <param name="stringOpen">Texto representativo del documento</param>
        System.Threading.Tasks.Task AddToSiriDocumentInteraction(string id, string title, string documentType, string stringOpen);

        /// <summary>
        ///  Comprueba si es soporta el uso de shortcuts de Siri
        /// </summary>
        bool IsCompatibleWithSiriShortcuts();
    }
}
