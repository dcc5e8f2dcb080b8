// Stand-in for Syncfusion.SfPdfViewer.XForms (Syncfusion.Xamarin.SfPdfViewer): loads a PDF from a
// stream, counts its pages (the "/Type /Page" objects of the file) and keeps the page in view,
// raising DocumentLoaded and PageChanged. Rendering the pages is a renderer's job: none here.
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Syncfusion.SfPdfViewer.XForms
{
    public class SfPdfViewer : View
    {
        static readonly Regex PageObject = new Regex(@"/Type\s*/Page(?![A-Za-z0-9])");

        int currentPage;

        public event EventHandler DocumentLoaded;
        public event EventHandler<PageChangedEventArgs> PageChanged;

        public int PageCount { get; private set; }

        public void LoadDocument(Stream stream)
        {
            var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            // Latin-1 maps each byte to one char, so the PDF's keywords read as written.
            var text = Encoding.GetEncoding("ISO-8859-1").GetString(bytes.ToArray());
            PageCount = PageObject.Matches(text).Count;
            currentPage = PageCount > 0 ? 1 : 0;
            DocumentLoaded?.Invoke(this, EventArgs.Empty);
        }

        public void Unload()
        {
            PageCount = 0;
            currentPage = 0;
        }

        public void GoToPage(int pageNumber)
        {
            if (pageNumber < 1 || pageNumber > PageCount || pageNumber == currentPage)
            {
                return;
            }
            currentPage = pageNumber;
            PageChanged?.Invoke(this, new PageChangedEventArgs(pageNumber));
        }

        public void GoToNextPage()
        {
            GoToPage(currentPage + 1);
        }

        public void GoToPreviousPage()
        {
            GoToPage(currentPage - 1);
        }
    }

    public class PageChangedEventArgs : EventArgs
    {
        internal PageChangedEventArgs(int newPageNumber)
        {
            NewPageNumber = newPageNumber;
        }

        public int NewPageNumber { get; }
    }
}
