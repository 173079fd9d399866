// a card given as a reward: shown with the card portrait (DataStoreRewardCard holds a DeckItemVO)
public class RewardCardVO : DeckItemVO
{
}
