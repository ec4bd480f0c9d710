/*
 * Draws the fixed instructions text as a 600 by 400 label centred on the screen, using the
 * CustomTextBox style, and skips it while GUINavegation.loading is set. For example, on a 1024 by
 * 768 screen the label starts at 212, 184.
 */
using System;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class GUIInstructions : MonoBehaviour
{
    public Vector2 scrollViewVector;
    public GUIStyle CustomTextBox;
    /// <summary>
    /// Typed as object, so the label call below goes through UnityRuntimeServices.Invoke, which
    /// picks the GUI.Label overload at run time.
    /// </summary>
    public object instructions;
    public GUIInstructions()
    {
        scrollViewVector = Vector2.zero;
    }
    public virtual void OnGUI()
    {
        instructions = "Playing Island Racer is easy and fun. Just select your island, select your car and play in one of three different modes: In Practice mode you race against the clock, in Match mode you race against a reckless computer driver, and in Online mode you race against other players via Internet. When the race starts, use your keyboard as follows:\n\nLeft and right arrow keys: Steering left and right\nUp and down arrow keys: Accelerate forward or backwards\nSpacebar: Applies the brakes to stop the car\nLetter C: Toggles between three different cameras\nLetter B: Temporarily changes the view to look back\nLetter T: Top perspective view. To get back on track\nCommand-F: Toggles between fullscreen and normal mode\n\nTo play online, just login and invite an available player, or wait to get invited. When you are logged-in you see a list of connected players along with their connection status, you can either double click an available player or wait until someone invites you to play online. The race starts a few seconds after the invited player accepts the invitation.";
        // loading is a static that GUINavegation sets just before it loads a game level, so the
        // text is not drawn on top of the loading notice.
        if (!GUINavegation.loading)
            UnityRuntimeServices.Invoke(typeof(GUI), "Label", new object[] { new Rect(Screen.width / 2 - 300, Screen.height / 2 - 200, 600, 400), instructions, CustomTextBox }, typeof(MonoBehaviour));
    }
    public virtual void Main()
    {
    }
}
