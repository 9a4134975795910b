using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Counts every collider entering this object's trigger, with no tag filter, so any overlap adds
/// one.
/// </summary>
public class Counter: MonoBehaviour {
    public Text CounterText;
    private int Count;
    // Start is called before the first frame update
    void Start() {
        Count = 0;
    }

    void OnTriggerEnter( Collider other ) {
        Count++;

        CounterText.text = "Count : " + Count.ToString();
    }
}
