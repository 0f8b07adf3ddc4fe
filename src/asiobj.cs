using UnityEngine;

public class asiobj : MonoBehaviour
{
  /// <summary>
  /// Links an lorvenor.asi.asiobj to four draw2d layers.
  /// </summary>
  public lorvenor.asi.asiobj refasiobj;
  public draw2d d2ddrawstatic;
  public draw2d d2ddrawdynamic;
  public draw2d d2dvisudrawstatic;
  public draw2d d2dvisudrawdynamic;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
