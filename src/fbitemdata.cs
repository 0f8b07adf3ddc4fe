/*
 * Holds the three strings that fbentrycontroller writes into one row's labels.
 */
using UnityEngine;

public class fbitemdata:ScriptableObject
{
    public string m_TheName;
    public string m_Date;
    public string m_Len;
}
