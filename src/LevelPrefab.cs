/*
 * Represents a level section that LevelController spawns and moves. It decides which previous
 * section it may follow and places power-ups at unused points in random order. When it meets
 * tagged colliders, it either triggers the next spawn or removes itself.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using static LevelController;

public class LevelPrefab : MonoBehaviour
{
    public int ID;
    public int[] CompatibleIDs;
    public Vector3[] PowerUpSpawnPoints;

    Stack<int> m_UnusedSpawnPointIdxs;

    void Awake()
    {
        List<int> _idxList = new List<int>();

        for (int i = 0; i < PowerUpSpawnPoints.Length; i++)
        {
            _idxList.Add(i);
        }

        // Ordering by a random key of -1, 0 or 1 shuffles the indices, and the stack hands out
        // each spawn point only once.
        m_UnusedSpawnPointIdxs = new Stack<int>(_idxList.OrderBy(i => Random.Range(-1, 2)));
    }

    public bool IsCompatible(int otherID)
    {
        return CompatibleIDs.Length == 0 || CompatibleIDs.Contains(otherID);
    }

    public void SpawnPowerUp(GameObject powerUpPrefab)
    {
        if (m_UnusedSpawnPointIdxs.Count == 0) return;

        GameObject _instance = Instantiate(powerUpPrefab, transform);
        _instance.transform.localPosition = PowerUpSpawnPoints[m_UnusedSpawnPointIdxs.Pop()];
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("SpawnTrigger"))
        {
            LevelController.Instance.SpawnLevelPrefab();
        }
        else if (collision.CompareTag("SpawnDestroyer"))
        {
            Destroy(gameObject);
        }
    }
}
