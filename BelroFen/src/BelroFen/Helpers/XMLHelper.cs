using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using BelroFen.Models;
using BelroFen.Platform;
using BelroFen.Resources;
using Humanizer;
using Xamarin.Forms;

namespace BelroFen.Helpers
{
    class XMLHelper
    {
        /// <summary>
        /// The maximum number of recent entries kept per file. Saving an extra entry drops the
        /// oldest one.
        /// </summary>
        public static int maxXMLElements = 9;

        public static bool SaveElementSearchRecentsXML(Recent newElement)
        {
			// Files are per user, named from a resource string plus the user id. Changing the
			// resource text orphans existing files.
			return SaveElementXML(newElement, AppResources.MenuSearch + DataPCL.IdUsuario + ".xml");
        }

        public static bool SaveElementDocumentsRecentsXML(Recent newElement)
        {
            return SaveElementXML(newElement, AppResources.Documents + DataPCL.IdUsuario + ".xml");
        }
        /// <summary>
        /// Save a element on a xml file for recents
        /// </summary>
        /// <param name="newElement"></param>
        /// <param name="xmlFileName"></param>
        /// <returns>True if you need send to interaction (this has been used >= 2)</returns>
        public static bool SaveElementXML (Recent newElement, string xmlFileName)
        {
            bool showSearchInteraction = false;
            string textResult = DependencyService.Get<ISaveAndLoad>().LoadText(xmlFileName);

            List<Recent> result = new List<Recent>();
            if (!String.IsNullOrEmpty(textResult))
            {
                // A corrupt file deserializes to null, which starts a new empty list and
                // overwrites the file on save.
                result = Deserialize<Recent>(textResult) ?? new List<Recent>();
            }

            //If exists, remove it to insert at first
            if (result.Contains(newElement))
            {
                int idxOf = result.IndexOf(newElement);
                newElement.TimesAsRecent = result[idxOf].TimesAsRecent + 1;

                result.RemoveAt(idxOf);

                //Check TimesAsRecent to see in interaction
                if(Device.RuntimePlatform == "iOS" &&  newElement.TimesAsRecent >= 2)
                    showSearchInteraction = true;
            }

            result.Insert(0, newElement);
            //Check the count, remove the last if we have need more than 9 
            if (result.Count > maxXMLElements)
            {
                // remove any lingering user activities so they don't show up in the system search
                if(Device.RuntimePlatform == "iOS")
                    DependencyService.Get<IPlatformFeatures>().RemoveSearchInteraction(result[result.Count - 1].searchText);

                // Only one element is removed, which is enough because each call adds only one.
                result.RemoveAt(result.Count - 1);
            }

			// If serialization fails, an empty string is saved and all recents are wiped.
			var textForSave = Serialize<Recent>(result);

			DependencyService.Get<ISaveAndLoad> ().SaveText(xmlFileName, textForSave);
            return showSearchInteraction;
        }

        /// <summary>
        /// Load the search xml Recents
        /// </summary>
        /// <returns>List of result objects</returns>
        public static List<T> LoadElementsSearchRecentsXML<T>()
        {
			return LoadElementsXML<T>(AppResources.MenuSearch + DataPCL.IdUsuario + ".xml");
        }

        public static List<T> LoadElementsXML<T>(string xmlFileName)
        {
			string textResult = DependencyService.Get<ISaveAndLoad>().LoadText(xmlFileName);

            List<T> result = new List<T>();
            if (!String.IsNullOrEmpty(textResult))
            {
                // This can return null when the stored text is invalid XML.
                result = Deserialize<T>(textResult);
            }

            return result;
        }

        /// <summary>
        /// Remove all rows in the search xml Recent
        /// </summary>
        public static void RemoveElementsSearchRecentsXML()
        {
            RemoveElementsXML(AppResources.MenuSearch + DataPCL.IdUsuario + ".xml");
        }

        public static void RemoveElementsXML(string xmlFileName)
        {
            // Before the file is emptied, the system search entries for every stored text are
            // removed.
            var xmlElements = LoadElementsXML<Recent>(xmlFileName);
            // remove any lingering user activities so they don't show up in the system search
            if(xmlElements != null && xmlElements.Count > 0)
            {
                var searchedWords = new string[xmlElements.Count];
                for (int i= 0; i< xmlElements.Count; i++) {
                    searchedWords[i] = xmlElements[i].searchText;
                }
                DependencyService.Get<IPlatformFeatures>().RemoveSearchInteraction(searchedWords);
            }
			DependencyService.Get<ISaveAndLoad> ().SaveText(xmlFileName, "");
        }

        private static string Serialize<T>(List<T> listElements)
        {
            string result = "";
            try
            {
                var xmlToSerialize = listElements;
                var serializer = new XmlSerializer(typeof(List<T>));
                var stringWriter = new StringWriter();

                serializer.Serialize(stringWriter, xmlToSerialize);
                result = stringWriter.ToString();
            }
            catch (Exception e)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
                result = "";
            }
            return result;
        }

        private static List<T> Deserialize<T> (string xml)
        {
            List<T> xmlObjectResult = new List<T>();
            try
            {
                var serializer = new XmlSerializer(typeof(List<T>));
                var reader = new StringReader(xml);
                    
                xmlObjectResult = (List<T>)serializer.Deserialize(reader);
            }
            catch (Exception e)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
                // Returns null on failure rather than an empty list, so callers must check for it.
                xmlObjectResult = null;
            }
            return xmlObjectResult;
        }
    }
}
