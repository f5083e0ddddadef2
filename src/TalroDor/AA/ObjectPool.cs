/*
 * Pools instances of one prefab. The constructor creates an initial batch, all inactive. GetObject
 * activates and hands out the first inactive instance, or instantiates a new one while the pool is
 * under its maximum. Callers return an object simply by deactivating it. Clear destroys each
 * instance still alive and empties the list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalroDor.AA
{
    public class ObjectPool
    {
        public List<GameObject> pooledObjects;
        GameObject pooledObj;
        int maxPoolSize;

        public ObjectPool(GameObject prefab, int initialPoolSize, int maxPoolSize)
        {
            pooledObjects = new List<GameObject>();
            this.maxPoolSize = maxPoolSize;

            pooledObj = prefab;

            for (int i = 0; i < initialPoolSize; i++)
            {
                GameObject newInstantiatedObj = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity);
                newInstantiatedObj.SetActive(false);
                pooledObjects.Add(newInstantiatedObj);
            }
        }

        public GameObject GetObject()
        {
            // Drops entries whose objects were destroyed elsewhere. Walking backwards keeps
            // RemoveAt from skipping the next element.
            for (int i = pooledObjects.Count - 1; i >= 0; i--)
            {
                if (pooledObjects[i] == null)
                {
                    pooledObjects.RemoveAt(i);
                }
            }

            for (int i = 0; i < pooledObjects.Count; i++)
            {
                if (!pooledObjects[i].activeSelf)
                {
                    pooledObjects[i].SetActive(true);
                    return pooledObjects[i];
                }
            }
            // Grows one instance at a time. With a maximum of 10 and 10 live entries all active,
            // it logs a warning and returns null, so callers must handle null.
            if (maxPoolSize > pooledObjects.Count)
            {
                GameObject newInstantiatedObj = GameObject.Instantiate(pooledObj, Vector3.zero, Quaternion.identity);
                newInstantiatedObj.SetActive(true);
                pooledObjects.Add(newInstantiatedObj);
                return newInstantiatedObj;
            }
            Debug.LogWarning("AA ObjectPool: Pool reached maximum size for "+pooledObj.name);
            return null;
        }
        public void Clear()
        {
            if (pooledObjects == null)
                return;

            for (int i = pooledObjects.Count - 1; i >= 0; i--)
            {
                if (pooledObjects[i] != null)
                    Object.Destroy(pooledObjects[i]);
            }
            pooledObjects.Clear();
        }
    }
}
