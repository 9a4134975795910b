/*
 * Spawns a coloured ball that drops a ground marker under its spawn point and scores itself on
 * contact. A ground hit ends the game, and a bucket trigger adds 1 point for a matching colour or
 * subtracts 5 for a mismatch. Matching compares the bucket's tag to ballColor, not any field on
 * the bucket. Any of these outcomes removes the ball together with its marker.
 */
using UnityEngine;

public class Ball: MonoBehaviour {

  public enum BallColors {
    Green,
    Red,
    Blue
  };

  public BallColors ballColor;
  [SerializeField]
  private GameObject ballMakerPrefab;
  private GameObject ballMarker;
  private GameObject ground;
  private GameObject ballContainer;


  // Start is called before the first frame update
  void Start() {
    ballContainer = GameObject.FindGameObjectWithTag("BallContainer");
    ground = GameObject.FindGameObjectWithTag("Ground");
    // The marker takes the ball's x and z and sits 0.12 above the ground, and nothing here moves
    // it afterwards.
    Vector3 markerPos = new Vector3(transform.position.x, ground.transform.position.y + 0.12f, transform.position.z);
    ballMarker = Instantiate(ballMakerPrefab, markerPos, Quaternion.identity, ballContainer.transform);
  }

  // Update is called once per frame
  void Update() {
    // Once the game is over, each remaining ball removes itself on its next frame.
    if (GameManager.Instance.isGameOver) {
      DestroyBall();
    }
  }

  private void OnCollisionEnter( Collision collision ) {
    if (collision.gameObject.CompareTag("Ground")) {
      GameManager.Instance.GameOver();
      DestroyBall();
    }
  }

  private void DestroyBall() {
    // The marker is parented to the container, not to the ball, so it has to be destroyed
    // separately.
    Destroy(ballMarker);
    Destroy(this.gameObject);
  }

  private void OnTriggerEnter( Collider other ) {

    // For example, a red ball entering the green bucket's trigger takes the else branch, giving -5
    // and playing "ScoreRemove".
    if (other.gameObject.CompareTag("GreenBucket")) {

      if (ballColor == BallColors.Green) {
        GameManager.Instance.AddScore(1);
        GameManager.Instance.animator.Play("ScoreAddGreen");
        DestroyBall();
      }
      else {
        GameManager.Instance.AddScore(-5);
        GameManager.Instance.animator.Play("ScoreRemove");
        DestroyBall();
      }

    }
    else if (other.gameObject.CompareTag("RedBucket")) {
      if (ballColor == BallColors.Red) {
        GameManager.Instance.AddScore(1);
        GameManager.Instance.animator.Play("ScoreAddRed");
        DestroyBall();
      }
      else {
        GameManager.Instance.AddScore(-5);
        GameManager.Instance.animator.Play("ScoreRemove");
        DestroyBall();
      }

    }
    else if (other.gameObject.CompareTag("BlueBucket")) {
      if (ballColor == BallColors.Blue) {
        GameManager.Instance.AddScore(1);
        GameManager.Instance.animator.Play("ScoreAddBlue");
        DestroyBall();
      }
      else {
        GameManager.Instance.AddScore(-5);
        GameManager.Instance.animator.Play("ScoreRemove");
        DestroyBall();
      }

    }
  }
}
