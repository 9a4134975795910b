/*
 * The tests drive the game through Scenes and the stub engine, checking spawning, scoring,
 * pausing, bucket dragging and restarting. They share static state: Engine.scene,
 * GameManager.Instance, Time.timeScale and Input. Each test begins by loading a scene, which wipes
 * the objects the previous test left, and then advances time only through Engine.Step. Contacts
 * and mouse events are delivered by SendMessage, because the stub engine never raises them itself.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// One class, so that the tests take the one engine in turn.
public class GameTests {
  /// <summary>
  /// Runs once for the class, so the scene list is registered a single time.
  /// </summary>
  static GameTests() => Scenes.Register();

  static GameManager Play() {
    // Loads Play directly by build index. The zero-length step then runs Start and a first Update
    // on every new object.
    SceneManager.LoadScene(1);
    Engine.Step(0);
    return GameManager.Instance;
  }

  static GameObject Tagged( string tag ) => GameObject.FindGameObjectWithTag(tag);

  [Fact]
  public void MenuExitsAndStarts() {
    SceneManager.LoadScene(0);
    GameManager.Instance.ExitGame();
    Assert.True(Application.isQuitting);
    GameManager.Instance.StartGame();
    Assert.Equal("Play", SceneManager.GetActiveScene().name);
    Assert.Same(Engine.scene.Last(g => g.GetComponent<GameManager>() != null), GameManager.Instance.gameObject);
  }

  [Fact]
  public void BallsSpawnFasterUntilTheIntervalRunsOut() {
    var game = Play();
    // The test expects the first ball between 2.9 and 3.1 seconds after starting.
    Engine.Step(2.9f);
    Assert.Empty(Scenes.Balls());
    Engine.Step(0.2f);
    var ball = Scenes.Balls().Single().transform.position;
    // The extra frame lets the new ball create its marker, which the test expects directly under
    // the ball at y 0.12.
    Engine.Step(0);
    var marker = Scenes.Markers().Single().transform.position;
    Assert.Equal((ball.x, 0.12f), (marker.x, marker.y));
    // The second ball is expected between 2.93 and 2.96 seconds later, sooner than the first
    // interval.
    Engine.Step(2.93f);
    Assert.Single(Scenes.Balls());
    Engine.Step(0.03f);
    Assert.Equal(2, Scenes.Balls().Count());
    // Runs whole seconds, up to 1000, until the game ends on its own.
    for (int i = 0; i < 1000 && !game.isGameOver; i++)
      Engine.Step(1);
    Assert.True(game.isGameOver);
    Assert.All(Scenes.Balls(), b => Assert.InRange(b.transform.position.x, -6, 6));
  }

  [Fact]
  public void CatchingScoresByColour() {
    var game = Play();
    foreach (var prefab in Scenes.ballPrefabs) {
      foreach (var tag in new[] { "GreenBucket", "RedBucket", "BlueBucket" }) {
        // Instantiating a prefab directly skips SpawnManager. Instantiate sends Awake, and the
        // following Step(0) sends Start.
        var ball = Object.Instantiate(prefab, Vector3.zero, Quaternion.identity).GetComponent<Ball>();
        Engine.Step(0);
        int before = game.score;
        ball.gameObject.SendMessage("OnTriggerEnter", Tagged(tag).GetComponent<Collider>());
        // A catch is right only when the tag is the ball's colour followed by "Bucket", for
        // example "RedBucket" for a red ball.
        bool right = tag == ball.ballColor + "Bucket";
        Assert.Equal((before + (right ? 1 : -5), right ? "ScoreAdd" + ball.ballColor : "ScoreRemove"), (game.score, game.animator.playing));
        Assert.Equal(game.score.ToString(), Scenes.scoreText.text);
        // Destruction takes effect only at the end of a frame, so this step is what lets ball
        // compare equal to null.
        Engine.Step(0);
        Assert.True(ball == null && !Scenes.Markers().Any());
      }
    }
  }

  [Fact]
  public void BallOnTheGroundEndsTheGame() {
    var game = Play();
    var first = Scenes.NextBall();
    // A second ball is spawned so that clearing is checked with more than one ball on screen.
    Scenes.NextBall();
    first.gameObject.SendMessage("OnCollisionEnter", new Collision { gameObject = Tagged("Ground") });
    Assert.True(game.isGameOver && Scenes.gameOverScreen.activeSelf);
    Engine.Step(10);
    Assert.Empty(Scenes.Balls());
    Assert.Empty(Scenes.Markers());
  }

  [Fact]
  public void EscapePausesAndResumesWhilePlaying() {
    var game = Play();
    var bucket = Tagged("RedBucket");
    var at = bucket.transform.position;
    Scenes.Escape();
    Assert.Equal((true, 0f, true), (game.isPause, Time.timeScale, Scenes.pauseScreen.activeSelf));
    // With the time scale at 0, ten seconds of frames add no time, so no ball should spawn and the
    // drag should leave the bucket where it was.
    Engine.Step(10);
    Scenes.Drag(bucket, at + new Vector3(1, 1, 0));
    Assert.Equal((0, at), (Scenes.Balls().Count(), bucket.transform.position));
    Scenes.Escape();
    Assert.Equal((false, 1f, false), (game.isPause, Time.timeScale, Scenes.pauseScreen.activeSelf));
    // Escape after game over is expected to leave the game unpaused.
    game.GameOver();
    Scenes.Escape();
    Assert.False(game.isPause);
  }

  [Fact]
  public void HeldBucketFollowsTheMouse() {
    Play();
    var bucket = Tagged("RedBucket");
    var body = bucket.GetComponent<Rigidbody>();
    // The target has z 3, but the test expects the held bucket to stay at z 0 with gravity off.
    var to = bucket.transform.position + new Vector3(1, 2, 3);
    Scenes.Drag(bucket, to);
    var at = bucket.transform.position;
    Assert.Equal(to.x, at.x, 3);
    Assert.Equal(to.y, at.y, 3);
    Assert.Equal((0f, false), (at.z, body.useGravity));
    body.linearVelocity = new Vector3(3, 0, 0);
    bucket.SendMessage("OnMouseUp");
    Assert.Equal((Vector3.zero, true), (body.linearVelocity, body.useGravity));
  }

  [Fact]
  public void BucketIsClampedToThePlayArea() {
    Play();
    var bucket = Tagged("GreenBucket");
    var body = bucket.GetComponent<Rigidbody>();
    // Each tuple is a start position and the position expected after one frame: y is kept within
    // 0.78 to 6 and x within -7 to 7. Only the case that starts below the floor is expected to
    // keep its x velocity of 1.
    foreach (var (x, y, toX, toY) in new[] { (2f, 0.75f, 2f, 0.78f), (2f, 6.1f, 2f, 6f), (7.1f, 3f, 7f, 3f), (-7.1f, 3f, -7f, 3f) }) {
      bucket.transform.position = new Vector3(x, y, 0);
      body.linearVelocity = new Vector3(1, 1, 0);
      Engine.Step(0);
      Assert.Equal((new Vector3(toX, toY, 0), y < 0.76f), (bucket.transform.position, body.linearVelocity.x == 1));
    }
  }

  [Fact]
  public void HeldBucketPushesARestingOne() {
    Play();
    var held = Tagged("RedBucket");
    var resting = Tagged("BlueBucket");
    held.SendMessage("OnMouseDown");
    // Both sides of the contact are sent, as the physics engine would send them to each body.
    held.SendMessage("OnCollisionEnter", new Collision { gameObject = resting });
    resting.SendMessage("OnCollisionEnter", new Collision { gameObject = held });
    Assert.Equal((new Vector3(-1, 0, 0), Vector3.zero), (resting.GetComponent<Rigidbody>().linearVelocity, held.GetComponent<Rigidbody>().linearVelocity));
  }

  [Fact]
  public void RestartAfterPauseAndGameOverStartsAfresh() {
    var game = Play();
    // Pausing first leaves the time scale at 0, so the test checks that Restart sets it back to 1.
    Scenes.Escape();
    game.GameOver();
    game.Restart();
    Engine.Step(0);
    var next = GameManager.Instance;
    // The stub's == treats the destroyed old manager as null.
    Assert.True(game == null);
    Assert.Equal((0, 1f, false, false), (next.score, Time.timeScale, next.isGameOver, next.isPause));
  }

  [Fact]
  public void CounterCountsEveryEntry() {
    Play();
    var counter = Engine.scene.Select(g => g.GetComponent<Counter>()).Single(c => c != null);
    var other = Tagged("RedBucket").GetComponent<Collider>();
    // Sending the same collider twice is expected to count twice, with no de-duplication.
    counter.gameObject.SendMessage("OnTriggerEnter", other);
    counter.gameObject.SendMessage("OnTriggerEnter", other);
    Assert.Equal("Count : 2", counter.CounterText.text);
  }
}
