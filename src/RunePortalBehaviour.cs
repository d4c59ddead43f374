using DG.Tweening;
using UnityEngine;

/// <summary>
/// Portal visual with hidden "Active" and "Beam" children until the rune activates or beams up.
/// </summary>
public class RunePortalBehaviour : MonoBehaviour
{
    // Start is called before the first frame update
    private void Start()
    {
        transform.Find("Active").gameObject.SetActive(false);
        transform.Find("Beam").gameObject.SetActive(false);

    }

    // Update is called once per frame
    void Update()
    {
    }

    private void OnTriggerEnter(Collider other)
    {
        // Any collider entering asks the rune; the rune only teleports once activated.
        transform.parent.parent.GetComponent<RuneEntity>().onEnteredPortal();
    }
    
    public void activate()
    {
        transform.Find("Active").gameObject.SetActive(true);
    }

    public void beamUp()
    {
        transform.Find("Beam").gameObject.SetActive(true);
    }
}
