/*
 * Keeps this component's GameObject alive when a new scene loads.
 */
using UnityEngine;

public class DDOL : MonoBehaviour {
    private void Awake() {
        DontDestroyOnLoad(gameObject);
    }
}
