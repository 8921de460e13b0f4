/*
 * Builds slider rows at runtime from one template child, shows the container and camera only from
 * the first AddTunable onward, and shares every current value as text. The first row uses the
 * template itself, and later rows are clones of it. AddTunable returns the row's list index, and
 * RemoveTunable shifts every later index down by one, so callers that keep indices must allow for
 * that.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public sealed class TunableManager : MonoBehaviour
{

    public static TunableManager instance;

    private List<Tunable> tunables;

    private GameObject tunablePrefab;

    private Transform elementsParent;

    private Camera camera;

    private void Start()
    {
        Singleton.Singleton.SetInstance(this, ref instance);
        camera = transform.Find("TunableCamera").GetComponent<Camera>();
        camera.enabled = false;
    }

    private void Init()
    {
        // A null list means setup has not happened yet, so this block runs once, on the first
        // AddTunable.
        if (tunables != null) return;

        tunables = new List<Tunable>();
        elementsParent = transform.Find("TunableCanvas/Container");
        elementsParent.GetComponent<SafeAreaUiElement>().Adjust();
        elementsParent.gameObject.SetActive(true);
        tunablePrefab = elementsParent.GetChild(0).gameObject;
        camera.enabled = true;
    }

    public int AddTunable(string name, System.Action<float> setter, float value, float min, float max)
    {
        Init();
        Tunable tunable;
        // With an empty list the template is shown and used directly, which also brings it back
        // after every row has been removed. Clones copy the template's state at the moment they
        // are made.
        if (tunables.Count == 0)
        {
            tunablePrefab.SetActive(true);
            tunable = tunablePrefab.GetComponent<Tunable>();
        }
        else
        {
            var g = Instantiate(tunablePrefab, elementsParent);
            g.SetActive(true);
            tunable = g.GetComponent<Tunable>();
        }

        tunable.SetVariable(name, setter, value, min, max);
        tunables.Add(tunable);

        return tunables.Count - 1;
    }

    public void RemoveTunable(int index)
    {
        // Indices outside 0 to Count - 1 are ignored.
        if (index < 0 || index > tunables.Count - 1) return;

        var tunable = tunables[index];
        tunables.RemoveAt(index);
        // The template is only hidden, as later AddTunable calls still reuse or clone it.
        if (tunable.gameObject == tunablePrefab)
        {
            tunablePrefab.SetActive(false);
        }
        else
        {
            Destroy(tunable.gameObject);
        }
    }

    public void OnShareClicked()
    {
        var shareText = GetShareText();
        new NativeShare().SetText(shareText).Share();
    }

    private string GetShareText()
    {
        var builder = new StringBuilder(256);
        // The output is a header made of the product name, " v", the version and a colon, then one
        // indented "Name: value" line per row, with no newline after the last row.
        builder.Append(Application.productName + " v" + Application.version + ":\n");
        for (var i = 0; i < tunables.Count; i++)
        {
            builder.Append("    " + tunables[i].GetSharableText());
            if (i != tunables.Count - 1)
            {
                builder.Append("\n");
            }
        }

        return builder.ToString();
    }

}
