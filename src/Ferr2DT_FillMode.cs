/// <summary>
/// Ways a terrain fill can be built, including none, inverted and fill-only variants.
/// </summary>
public enum Ferr2DT_FillMode {
	Closed,
	Skirt,
	None,
	InvertedClosed,
	FillOnlyClosed,
	FillOnlySkirt
}
