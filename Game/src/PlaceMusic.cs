/// <summary>
/// The kind of music a Place has, set through Place.placeMusic.
/// </summary>
public enum PlaceMusic
{
	ClosedPlaces,
	OpenPlaces,
	Village
}
