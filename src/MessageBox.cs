/*
 * Shows a description text and turns OK and back clicks into one-shot callbacks. Each click hides
 * the view through UIManager, then runs its own callback if one is set.
 */
using UnityEngine;

//
// Auto-generated, interface to the NGUI view 'MessageBox'.
//
public class MessageBox : NGUIView
{
    public UILabel DescriptionLabel;

    public string Description
    {
        set
        {
            DescriptionLabel.text = value;
        }
    }

    public delegate void ButtonCallback();

    public ButtonCallback OkButtonCallback { get; set; }

    public ButtonCallback BackButtonCallback { get; set; }

    public override void Awake()
    {
        base.Awake();

        if (DescriptionLabel == null)
        {
            Debug.LogError("Error in MessageBox: DescriptionLabel not set in the inspector.", gameObject);
        }
    }

    public void OnOkButtonClicked()
    {
        UIManager.HideUIView(Name, true);

        if (OkButtonCallback != null)
        {
            OkButtonCallback();
            OkButtonCallback = null;
        }

        // The unused back callback is cleared too, so both must be assigned again before the box
        // is next shown.
        BackButtonCallback = null;
    }

    public void OnBackButtonClicked()
    {
        UIManager.HideUIView(Name, true);

        if (BackButtonCallback != null)
        {
            BackButtonCallback();
            BackButtonCallback = null;
        }

        // As with the OK path, the unused OK callback is dropped as well.
        OkButtonCallback = null;
    }
}
