/*
 * Slides a trashcan lid 30 units left along local X to open it, and back to the position recorded
 * in Awake to close it. The N and M keys open and close it.
 */
using DG.Tweening;
using UnityEngine;

public class Trashcan : MonoBehaviour
{
    public GameObject trashcanLid;

    private Vector3 closedLocalPosition;

    private void Awake()
    {
        closedLocalPosition = trashcanLid.transform.localPosition;
	}

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.N))
        {
            OpenLid();
        }
        else if (Input.GetKeyDown(KeyCode.M))
        {
            CloseLid();
        }
    }

    public void OpenLid()
    {
        // The offset is taken from the recorded closed position rather than the current one, so
        // repeated opens always end at the same spot.
        trashcanLid.transform.DOLocalMoveX(closedLocalPosition.x - 30f, 0.25f, false);
	}

    public void CloseLid()
    {
        trashcanLid.transform.DOLocalMoveX(closedLocalPosition.x, 0.25f, false);
	}
}
