/// <summary>
/// Empty deck value object with no fields; its constructor does nothing.
/// </summary>
public class DeckVO
{
    public DeckVO ()
    {

    }
}
