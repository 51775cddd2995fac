// The popups under "Popups"; PopupController shows one type at a time. Main (also Default) means
// that no popup is shown.
public enum PopupType
{
    Main = 0,
    Default = Main,
    Profile,
    UnitInfo,
    UnitLevelUp,
    IAP,
    NameChange,
    SearchForUser,
    Leaderboards,
    SquadLeaderboards,
    GoonLeaderboards,
    SafePopup,
    LevelUpWindow,
    TapjoyCurrencyReward,
    UnclaimedCashTax,
    GodfatherLog,
    ExitConfirmation,
    FriendInviteReward,
    ConsecutiveLogins,
    NotEnoughCash,
    ResourceConfirmation,
    FreeGreenChips
}
