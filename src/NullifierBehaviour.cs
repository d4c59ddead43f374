/*
 * A barrier trigger passes anything that enters it to the parent NullifierEntity. It then flashes
 * red and fades back to its starting colour over 2 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NullifierBehaviour : MonoBehaviour
{
    private Color _origColor;
    
    // Start is called before the first frame update
    void Start()
    {
        Material nmat = GetComponentInChildren<Renderer>().material;
        // Feeds the barrier's z and y scale to the shader so its texture tiles to fit its size.
        nmat.SetVector("_Scale", new Vector4(transform.localScale.z, transform.localScale.y, 1, 1));
        _origColor = nmat.GetColor("_Color");
    }

    // Update is called once per frame
    void Update()
    {

    }
    
    void OnTriggerEnter(Collider other)
    {
        GetComponentInParent<NullifierEntity>().onNullifierHit(other.gameObject);
        StartCoroutine(onHit(other.transform.position));
    }
    
    IEnumerator onHit(Vector3 pos)
    {
        Material mat = GetComponentInChildren<Renderer>().material;
        
        float t = 0;
        while (t < 2)
        {
            t+=Time.deltaTime;
            // t / 2 runs from 0 to 1 over two seconds; at t = 1 the colour is halfway between red
            // and the original.
            mat.SetColor("_Color", Color.Lerp(Color.red, _origColor, t / 2));
            yield return null;
        }
        // Setting the exact original colour afterward removes any overshoot left from the last
        // frame.
        mat.SetColor("_Color", _origColor);
        yield return null;
    }
}
