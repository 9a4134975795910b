// Plays the engine's part: builds the scenes in code and plays one game, sending input and contacts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static System.Console;

// Scenes.Register appends Menu and then Play, so Menu gets build index 0 and Play index 1.
Scenes.Register();
// Builds the Menu scene, which holds only a GameManager, and sends Awake before returning.
SceneManager.LoadScene(0);
GameManager.Instance.StartGame();
// Instance is read only after StartGame, so game is the manager built with the Play scene, not the
// menu's one that the scene change destroys.
var game = GameManager.Instance;
WriteLine($"StartGame: scene {SceneManager.GetActiveScene().name}");
var ball = Scenes.NextBall();
WriteLine($"{ball.ballColor} ball at {ball.transform.position}, marker at {Scenes.Markers().Last().transform.position}");
var bucket = GameObject.FindGameObjectWithTag(ball.ballColor + "Bucket");
// Moves the bucket under the ball. A y of 0.78 is the height at which Play creates every bucket.
Scenes.Drag(bucket, new Vector3(ball.transform.position.x, 0.78f, 0));
bucket.SendMessage("OnMouseUp");
// The stub's frame loop never detects contacts, so the host delivers the trigger itself, passing
// the bucket's Collider as the argument.
ball.gameObject.SendMessage("OnTriggerEnter", bucket.GetComponent<Collider>());
WriteLine($"{bucket.tag} dragged to {bucket.transform.position} catches it: score {game.score}");
ball = Scenes.NextBall();
// Picks a bucket of another colour: blue for a red ball, and red for any other ball.
bucket = GameObject.FindGameObjectWithTag(ball.ballColor == Ball.BallColors.Red ? "BlueBucket" : "RedBucket");
ball.gameObject.SendMessage("OnTriggerEnter", bucket.GetComponent<Collider>());
WriteLine($"{ball.ballColor} ball into {bucket.tag}: score {game.score}");
Scenes.Escape();
// This runs while paused, so if the game set the time scale to 0, Step adds no time. Waiting
// routines then stay put and bodies don't move.
Engine.Step(10);
WriteLine($"Escape: paused {game.isPause}, balls after 10 s {Scenes.Balls().Count()}");
Scenes.Escape();
WriteLine($"Escape: paused {game.isPause}");
Scenes.NextBall().gameObject.SendMessage("OnCollisionEnter", new Collision { gameObject = GameObject.FindGameObjectWithTag("Ground") });
Engine.Step(10);
WriteLine($"Ball on the ground: game-over screen {Scenes.gameOverScreen.activeSelf}, balls after 10 s {Scenes.Balls().Count()}");
// game keeps pointing at the old manager, so the next line reads a fresh GameManager.Instance.
game.Restart();
WriteLine($"Restart: score {GameManager.Instance.score}, then a {Scenes.NextBall().ballColor} ball");
GameManager.Instance.ExitGame();
WriteLine($"ExitGame: quitting {Application.isQuitting}");

public static class Scenes {
  /// <summary>
  /// These statics are overwritten each time a scene is built, so they always refer to the last
  /// scene loaded.
  /// </summary>
  public static GameObject gameOverScreen, pauseScreen;
  public static GameObject[] ballPrefabs;
  public static Text scoreText;

  public static void Register() {
    SceneManager.scenes.Add(("Menu", Manager));
    SceneManager.scenes.Add(("Play", Play));
  }

  static void Play() {
    Make("MainCamera", 0, 3, -10).AddComponent<Camera>();
    Make("Ground");
    Make("BallContainer");
    // The Play scene builds its own manager as well, with its own score text and screens.
    Manager();
    // The marker is a prefab, kept out of Engine.scene, and it is given to every ball prefab.
    var marker = new GameObject(true);
    // One ball prefab per BallColors value, in enum order. Prefabs get no frames until they are
    // instantiated.
    ballPrefabs = Enum.GetValues<Ball.BallColors>().Select(color => {
      var ball = new GameObject(true).AddComponent<Ball>();
      ball.ballColor = color;
      Serialize(ball, "ballMakerPrefab", marker);
      ball.gameObject.AddComponent<Rigidbody>();
      ball.gameObject.AddComponent<Collider>();
      return ball.gameObject;
    }).ToArray();
    Serialize(Make(null, 0, 8).AddComponent<SpawnManager>(), "ballPrefabs", ballPrefabs);
    foreach (var color in Enum.GetValues<Bucket.BucketColors>()) {
      // Buckets are spaced 4 units apart. An enum value v stands at x = 4v - 4, so 0, 1 and 2 give
      // -4, 0 and 4.
      var bucket = Make(color + "Bucket", (int)color * 4 - 4, 0.78f);
      bucket.AddComponent<Bucket>().bucketColor = color;
      bucket.AddComponent<Rigidbody>();
      bucket.AddComponent<Collider>();
    }
    var counter = Make(null);
    counter.AddComponent<Collider>();
    counter.AddComponent<Counter>().CounterText = counter.AddComponent<Text>();
  }

  static void Manager() {
    var game = Make(null).AddComponent<GameManager>();
    game.gameObject.AddComponent<Animator>();
    Serialize(game, "scoreText", scoreText = game.gameObject.AddComponent<Text>());
    Serialize(game, "scoreObj", game.gameObject);
    Serialize(game, "gameOverScreenObj", gameOverScreen = Make(null));
    Serialize(game, "pauseScreenObj", pauseScreen = Make(null));
    gameOverScreen.SetActive(false);
    pauseScreen.SetActive(false);
  }

  static GameObject Make( string tag, float x = 0, float y = 0, float z = 0 ) {
    var g = new GameObject { tag = tag };
    g.transform.position = new Vector3(x, y, z);
    return g;
  }

  // Sets a private [SerializeField] field, as the engine's serializer does.
  static void Serialize( object target, string field, object value ) =>
    target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

  /// <summary>
  /// Prefabs are never in Engine.scene, so only instantiated balls that are not yet removed are
  /// counted.
  /// </summary>
  public static IEnumerable<Ball> Balls() => Engine.scene.Select(g => g.GetComponent<Ball>()).Where(b => b != null);

  public static IEnumerable<GameObject> Markers() =>
    Engine.scene.Where(g => g.transform.parent == GameObject.FindGameObjectWithTag("BallContainer").transform);

  // Runs frames, 10 s at most, until a new ball has spawned and started.
  public static Ball NextBall() {
    // New balls are found by set difference against the balls that existed before.
    var before = Balls().ToList();
    for (int frame = 0; frame < 100 && !Balls().Except(before).Any(); frame++)
      Engine.Step(0.1f);
    // The extra zero-length frame gives a ball spawned during the last frame its Start and then a
    // first Update. First throws if no ball appeared within the 100 frames.
    Engine.Step(0);
    return Balls().Except(before).First();
  }

  // Grabs the bucket off its centre and drags it to stand at the given point.
  public static void Drag( GameObject bucket, Vector3 to ) {
    // A 10 by 20 pixel offset is 0.1 by 0.2 units at the camera's scale. The same offset is used
    // at the start and at the target, so a bucket that keeps its grab offset ends exactly at to.
    var grab = new Vector3(10, 20, 0);
    // With the camera at (0, 3, -10), a bucket at (0, 0.78) maps to screen (480, 48), plus the
    // offset gives (490, 68).
    Input.mousePosition = Camera.main.WorldToScreenPoint(bucket.transform.position) + grab;
    bucket.SendMessage("OnMouseDown");
    Input.mousePosition = Camera.main.WorldToScreenPoint(to) + grab;
    bucket.SendMessage("OnMouseDrag");
  }

  public static void Escape() {
    // Step clears Input.down after Update, so the key reads as down for exactly one frame.
    Input.down.Add(KeyCode.Escape);
    Engine.Step(0);
  }
}
