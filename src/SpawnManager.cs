/*
 * Spawns a random ball prefab at a random offset from this object on a shrinking interval. Each
 * cycle starts the next coroutine rather than looping, and the chain stops once the game-over flag
 * is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpawnManager: MonoBehaviour {
  [SerializeField]
  private GameObject[] ballPrefabs;
  float waitTime = 3;
  // Start is called before the first frame update
  void Start() {
    StartCoroutine(SpawnCycle());
  }

  private IEnumerator SpawnCycle() {
    if (!GameManager.Instance.isGameOver) {
      yield return new WaitForSeconds(waitTime);
      SpawnBall();
      // Starting from 3, the first spawn leaves 2.95. Steps shrink as the wait falls, and a wait
      // of 0 or less ends the game.
      if (waitTime <= 0) {
        GameManager.Instance.GameOver();
      }
      else if (waitTime < 1) {
        waitTime -= 0.005f;
      }
      else if (waitTime < 1.25f) {
        waitTime -= 0.01f;
      }
      else if (waitTime < 1.5f) {
        waitTime -= 0.02f;
      }
      else if (waitTime < 2) {
        waitTime -= 0.03f;
      }
      else {
        waitTime -= 0.05f;
      }
      StartCoroutine(SpawnCycle());
    }
  }

  private void SpawnBall() {
    if (!GameManager.Instance.isGameOver) {
      Instantiate(ballPrefabs[Random.Range(0, ballPrefabs.Length)], transform.position + GetRandomSpawnPosition(), Quaternion.identity);
    }
  }

  private Vector3 GetRandomSpawnPosition() {
    // Offsets range over x in [-6, 6] and y in [-1, 1] around the spawner.
    return new Vector3(Random.Range(-6f, 6f), Random.Range(-1f, 1f), 0f);
  }
}
