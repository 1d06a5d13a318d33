// Stand-in for the engine's text component: it only holds its text.
namespace TMPro;

public class TextMeshProUGUI : UnityEngine.Behaviour { public string text = ""; }
