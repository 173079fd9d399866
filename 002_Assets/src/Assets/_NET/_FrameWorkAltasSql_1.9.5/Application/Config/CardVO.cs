/// <summary>
/// Wraps a single card's runtime deck data in one field.
/// </summary>
public class CardDetailVO
{
    public DeckItemVO detail;
}
