// The full-screen windows WindowController shows. Main means that no window covers the menu;
// Library is the menu's older name.
public enum WindowType
{
    Main = 0,
    Library = Main,
    LevelInfoWindow,
    SafeOpenWindow
}
