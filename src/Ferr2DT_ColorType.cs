/// <summary>
/// Ways of coloring terrain vertices, from one solid color to keeping existing vertex colors.
/// </summary>
public enum Ferr2DT_ColorType {
	SolidColor,
	Gradient,
	DistanceGradient,
	PreserveVertColor
}
