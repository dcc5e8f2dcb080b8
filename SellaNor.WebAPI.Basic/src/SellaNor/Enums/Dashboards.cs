namespace SellaNor.Enums.Dashboards
{
    /// <summary>
    /// How a dashboard widget is shown. -1 (no widget type) is kept outside the enum.
    /// infolder behaves as Hierarchy and inquery as Document. An Elemento is a Document widget: only
    /// Document widgets get a viewer URL, and a lone Elemento on the init page opens as a document.
    /// </summary>
    public enum WidgetType
    {
        Elemento = 0,
        Texto = 1,
        Button = 2,
        Document = Elemento,
        RealTime = 4,
        Hierarchy = Texto,
        infolder = Hierarchy,
        inquery = Document
    }
}
