/*
 * Recycles GameObjects by prefab index. getObject reuses the oldest parked instance of a type or
 * instantiates a new one under this transform, and destroyObject deactivates an instance and parks
 * it for reuse. The index picks both the prefab and its active and inactive lists, which Start
 * creates one per prefab, so calls must come after Start.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectPooler : MonoBehaviour
{
    private List<List<GameObject>> activeList = new List<List<GameObject>>();
    private List<List<GameObject>> inActiveList = new List<List<GameObject>>();
    public List<GameObject> objectPrefab;
    public int initialCount;

    void Start()
    {
        for (int i = 0; i < objectPrefab.Count; i++)
        {
            activeList.Add(new List<GameObject>());
            inActiveList.Add(new List<GameObject>());
        }
    }

    void Update()
    {
    }

    public GameObject getObject(int type)
    {
        GameObject obj;

        var inActive = inActiveList[type];
        var active = activeList[type];
        if (inActive.Count > 0)
        {
            obj = inActive[0];
            inActive.RemoveAt(0);
        }
        else
        {
            obj = create(type);
        }

        active.Add(obj);
        obj.SetActive(true);

        return obj;
    }

    /// <summary>
    /// type defaults to 0, so instances of any other prefab must pass their index.
    /// </summary>
    public void destroyObject(GameObject gObj, int type = 0)
    {
        var inActive = inActiveList[type];
        activeList[type].Remove(gObj);

        inActive.Add(gObj);
        gObj.SetActive(false);
    }

    private GameObject create(int type)
    {
        var gObj = Instantiate(objectPrefab[type]);
        gObj.transform.parent = transform;
        return gObj;
    }
}
