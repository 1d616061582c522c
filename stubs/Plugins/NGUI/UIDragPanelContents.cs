// Stand-in for NGUI 2's UIDragPanelContents (NGUI not available here): keeps the panel its object's
// drags would scroll.
using UnityEngine;

public class UIDragPanelContents : MonoBehaviour
{
    public UIDraggablePanel draggablePanel;
}
