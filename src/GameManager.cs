/*
 * Holds the score, the pause and game-over flags, and the UI screens. Balls, buckets and the
 * spawner read these flags through the static Instance and call AddScore and GameOver.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
public class GameManager: MonoBehaviour {
  public static GameManager Instance;
  public int score;

  [SerializeField]
  private Text scoreText;

  [SerializeField]
  private GameObject gameOverScreenObj;
  [SerializeField]
  private GameObject pauseScreenObj;
  [SerializeField]
  private GameObject scoreObj;
  public bool isPause;
  public bool isGameOver;
  public Animator animator;


  private void Awake() {
    // A later instance leaves the existing reference in place.
    if (Instance == null)
      Instance = this;
  }
  // Start is called before the first frame update
  void Start() {
    this.animator = this.GetComponent<Animator>();
    isPause = false;
    isGameOver = false;
    // Time.timeScale is global and survives scene loads, so a restart after pausing would
    // otherwise stay frozen.
    Time.timeScale = 1;
    score = 0;
  }

  // Update is called once per frame
  void Update() {
    // Escape is ignored after game over, so pausing cannot hide the game-over screen.
    if (!isGameOver) {
      if (Input.GetKeyDown(KeyCode.Escape)) {
        isPause = !isPause;
        Pause(isPause);
      }
    }

  }

  public void AddScore( int amount ) {
    score += amount;
    scoreText.text = score.ToString();
  }

  public void GameOver() {
    isGameOver = true;
    gameOverScreenObj.SetActive(true);
  }

  public void Pause( bool pause ) {
    if (pause) {
      // A time scale of 0 halts physics and scaled waits such as the spawner's WaitForSeconds.
      Time.timeScale = 0f;
      pauseScreenObj.SetActive(true);
    }
    else {
      Time.timeScale = 1f;
      pauseScreenObj.SetActive(false);
    }
  }

  public void ExitGame() {
    Application.Quit();
  }

  public void StartGame() {
    SceneManager.LoadScene(1);
  }

  public void Restart() {
    SceneManager.LoadScene(SceneManager.GetActiveScene().name);

  }
}
