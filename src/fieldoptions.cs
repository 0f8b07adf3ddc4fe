using UnityEngine;
/// <summary>
/// Holds the range and kind for one property field; the bounds are untyped.
/// </summary>
public class fieldoptions:MonoBehaviour
{
    public System.Object min;
    public System.Object max;
    public asiproperties.Fieldtype type;
    // Start is called before the first frame update
    void Start()
    {
        
    }

        // Update is called once per frame
    void Update()
    {
        
    }
	}
