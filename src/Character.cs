/// <summary>
/// Values run from JACK = 0 in order; inserting or reordering shifts every later value.
/// </summary>
public enum Character
{
	JACK,
	SULLIVAN,
	QUEEN,
	PADRE,
	GRAVEDIGGER,
	SNAKEEYES,
	FIREFLY,
	VANESSA,
	RAMIREZ,
	MARSHALL,
	SOLDIER,
	VILLAGER,
	GANGSTER,
	CLERK,
	LEEROY,
	ACE,
	BEE,
	SHORTY,
	// No one talks (a narrated line); last so the values above keep their numbers.
	None
}
