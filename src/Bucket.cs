/*
 * Lets the player drag buckets with the mouse in a fixed z plane and clamps them inside a box. A
 * bucket that the held one bumps into is pushed away from it. Only one static reference tracks the
 * held bucket, and all instances share it. Gravity is switched off while dragging and restored on
 * release.
 */
using UnityEngine;

public class Bucket: MonoBehaviour {
  public enum BucketColors {
    Blue,
    Red,
    Green
  };
  private Vector3 grabOffset;

  private float posZ;
  /// <summary>
  /// Shared by every bucket, and null while none is held.
  /// </summary>
  public static GameObject currentlyHoldingBucket = null;

  private Rigidbody rb;
  public BucketColors bucketColor;
  // Start is called before the first frame update
  void Start() {
    posZ = transform.position.z;
    rb = GetComponent<Rigidbody>();
  }

  private Vector3 GetScreenPosition() {
    return Camera.main.WorldToScreenPoint(transform.position);
  }

  private void OnMouseDown() {
    if (!GameManager.Instance.isGameOver && !GameManager.Instance.isPause) {
      // Input.mousePosition has z 0, so the offset's z is the negated camera depth. Subtracting
      // the offset in OnMouseDrag restores that depth for ScreenToWorldPoint and keeps the grab
      // point under the cursor.
      grabOffset = Input.mousePosition - GetScreenPosition();
      currentlyHoldingBucket = this.gameObject;
      rb.useGravity = false;
    }
  }

  private void OnMouseDrag() {
    if (!GameManager.Instance.isGameOver && !GameManager.Instance.isPause) {
      Vector3 worldPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition - grabOffset);
      transform.position = new Vector3(worldPosition.x, worldPosition.y, posZ);
    }
  }

  private void OnMouseUp() {
    // Release is not gated by pause. Velocity is cleared so the bucket falls straight down once
    // gravity returns.
    if (currentlyHoldingBucket == this.gameObject) {
      currentlyHoldingBucket.GetComponent<Rigidbody>().linearVelocity = Vector3.zero;
      currentlyHoldingBucket = null;
      rb.useGravity = true;
    }
  }

  // Update is called once per frame
  void Update() {
    // A bucket that dips below 0.76 snaps to 0.78. The top edge (6) and the sides (±7) also stop
    // its motion.
    if (transform.position.y < 0.76f) {
      transform.position = new Vector3(transform.position.x, 0.78f, posZ);
    }
    if (transform.position.y > 6f) {
      transform.position = new Vector3(transform.position.x, 6f, posZ);
      rb.linearVelocity = Vector3.zero;
    }
    if (transform.position.x > 7f) {
      transform.position = new Vector3(7f, transform.position.y, posZ);
      rb.linearVelocity = Vector3.zero;
    }
    if (transform.position.x < -7f) {
      transform.position = new Vector3(-7, transform.position.y, posZ);
      rb.linearVelocity = Vector3.zero;
    }
  }

  private void OnCollisionEnter( Collision collision ) {
    if (collision.gameObject.CompareTag("RedBucket") || collision.gameObject.CompareTag("BlueBucket") || collision.gameObject.CompareTag("GreenBucket")) {
      if (currentlyHoldingBucket != null) {
        // Only a resting bucket struck by the held one reacts, receiving an impulse of magnitude 1
        // pointing away from the held bucket.
        if (collision.gameObject == currentlyHoldingBucket && this.gameObject != currentlyHoldingBucket) {
          Vector3 pushDirection = (transform.position - currentlyHoldingBucket.transform.position).normalized;
          rb.AddForce(pushDirection * 1f, ForceMode.Impulse);
        }
      }
    }
  }
}
