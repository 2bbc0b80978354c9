// A plain stand-in for Unity's UI controls: they hold what the script sets and the host reads.
namespace UnityEngine.UI;
public class Image : Component
{
    public Sprite sprite;
}

public class RawImage : Component
{
    public Rect uvRect;
}

public class Text : Component
{
    public string text = "";
}

public class Button : Component
{
    public bool interactable = true;
    public Image image => GetComponent<Image>();
}

public class Slider : Component
{
    public float value;
}

public class Toggle : Component
{
    public bool isOn;
}
