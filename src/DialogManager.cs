/*
 * Holds three shared dialog strings and puts the player's name into dialog text.
 */
using Godot;

public class DialogManager
{
    public static string dialog1;
    public static string dialog2;
    public static string dialog3;
    public static string Format(string TextToFormat)
    {
        // Godot's ReplaceN ignores case, so every %NAME% in any casing becomes
        // GameManager.username.
        return TextToFormat.ReplaceN("%NAME%", GameManager.username);
        
    }
}
