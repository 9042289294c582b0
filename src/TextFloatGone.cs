/*
 * Shows a number that drifts upward while fading, then sends its own object back to pool 9999.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TextFloatGone : MonoBehaviour
{
    public float moveAmountY = 1, moveSpeed = 1;
    TextMesh text;
    Vector3 destination;
     Color startColor;

    void Awake()
    {
        text = GetComponent<TextMesh>();
        // The colour from Awake is the full-opacity colour that every reuse of this pooled object
        // resets to.
        startColor = text.color;
    }
    public void SetNum(int num)
    {
        text.color = startColor;
        text.text = num.ToString();
        // The target is moveAmountY above where the object stands when called, so the caller
        // positions it first.
        destination = transform.position;
        destination.y += moveAmountY;
        StartCoroutine("MoveUp");
    }
    IEnumerator MoveUp()
    {
         
        // MoveTowards lands exactly on the target, which ends the loop. With the defaults the rise
        // takes one second and alpha falls by 0.25 per second.
        while (transform.position != destination)
        {
            transform.position = Vector3.MoveTowards(transform.position, destination, moveSpeed * Time.deltaTime);
            var col = text.color;
            col.a -= Time.deltaTime * 0.25f;            
            text.color = col;
            yield return 0;
        }
        FastPoolManager.GetPool(9999).FastDestroy(gameObject);
    }
}
