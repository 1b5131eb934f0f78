namespace lanvaria.Objects
{
	/// <summary>
	/// How a statistics report is shown. The properties page names the kinds otherwise than the
	/// diagrams page (X2DGraphic the graphic, XYScatterDiagram the dots, VBDiagram the bars,
	/// VerticalHistogram, PieDiagram the diagram, ScaleDiagram the plane, IndicatorDiagram,
	/// Table and DynamicTable the two tables): those names are the same values.
	/// </summary>
	public enum EReportViewType
	{
		Graphic,
		GrapfRoof,
		DotsDiagram,
		Histogramm,
		VertHistogramm,
		Diagram,
		Plane,
		Indicators,
		ReportTable,
		SumReportTable,

		X2DGraphic = Graphic,
		XYScatterDiagram = DotsDiagram,
		VBDiagram = Histogramm,
		VerticalHistogram = VertHistogramm,
		PieDiagram = Diagram,
		ScaleDiagram = Plane,
		IndicatorDiagram = Indicators,
		Table = ReportTable,
		DynamicTable = SumReportTable
	}
}
