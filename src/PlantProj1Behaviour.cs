/*
 * Pooled pellet fired by the turret plant. move starts a routine that slides the pellet at 4 units
 * per second toward its target for time seconds, then returns it to the ObjectPooler on its
 * parent. Hitting any trigger stops the movement, shows the Explosion child for 0.2 seconds and
 * returns the pellet. Such a hit also kills a player that is neither dead nor drowning, or an
 * animal. _destroyed, cleared on enable, stops the movement routine from returning the pellet a
 * second time after a hit.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class PlantProj1Behaviour : MonoBehaviour
{
    private bool _move;
    private bool _destroyed;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnEnable()
    {
        _destroyed = false;
    }

    private void OnDisable()
    {
        
    }

    public void move(Vector3 endPos, float time)
    {
        _move = true;
        StartCoroutine(moveRoutine(endPos, time));
    }

    private void OnTriggerEnter(Collider other)
    {
        StartCoroutine(destroyRoutine());
        if (other.CompareTag("Player"))
        {
            if (!other.GetComponent<MovementHandler>().isDead() && !other.GetComponent<MovementHandler>().isDrowning())
            {
                NineLivesEvents.onKill(other.gameObject, DeathType.Shot);
            }
            
            AudioManager.playSFX(SFXType.Pellet);
        }
        else if (other.CompareTag("Animal"))
        {
            other.GetComponentInParent<AttackAnimalEntity>().kill();
            AudioManager.playSFX(SFXType.Pellet);
        }
    }

    IEnumerator moveRoutine(Vector3 endPos, float time)
    {
        Vector3 dir = (endPos-transform.position).normalized;
        Vector3Int currTile = TileUtils.getTilePositionFromWorld(transform.position);
        float t = 0f;

        while (_move && t < time)
        {
            // Speed is 4 units per second, so with time 2.5 the pellet covers about 10 units along
            // dir.
            this.transform.position += dir * Time.deltaTime*4;
            
            t += Time.deltaTime;
            yield return null;
        }

        if (!_destroyed)
        {
            transform.parent.GetComponent<ObjectPooler>().destroyObject(gameObject);
        }
    }

    IEnumerator destroyRoutine()
    {
        _destroyed = true;
        _move = false;
        this.transform.Find("Explosion").gameObject.SetActive(true);
        this.transform.Find("pellet").gameObject.SetActive(false);
        yield return new WaitForSeconds(0.2f);
        this.transform.Find("Explosion").gameObject.SetActive(false);
        // The pellet child is shown again before pooling so the reused object starts visible.
        this.transform.Find("pellet").gameObject.SetActive(true);
        transform.parent.GetComponent<ObjectPooler>().destroyObject(gameObject);
    }
}
