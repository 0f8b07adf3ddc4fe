/*
 * Fills one browser row. SetVisualElement looks up the name, date and len labels once, and SetData
 * then copies an fbitemdata's strings into them, so SetVisualElement must run first.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class fbentrycontroller
{
    Label m_NameLabel;
    Label m_DateLabel;
    Label m_LenLabel;
    public void SetVisualElement(VisualElement visualElement)
    {
        m_NameLabel = visualElement.Q<Label>("name");
        m_DateLabel = visualElement.Q<Label>("date");
        m_LenLabel = visualElement.Q<Label>("len");
    }
    public void SetData(fbitemdata Data)
    {
        m_NameLabel.text = Data.m_TheName;
        m_DateLabel.text = Data.m_Date;
        m_LenLabel.text = Data.m_Len;
    }
}
