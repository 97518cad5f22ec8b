/*
 * Drives one player character: reads move and rake axes from an assigned InputSource, moves a
 * CharacterController under gravity, shoves nearby leaf rigidbodies, and performs a rake. Update
 * handles walking and starts a rake when the rake stick is flicked. The rake then runs through a
 * 0.15 s SimpleTimer into Rake, then a SimpleTween that slides the player back, then FinishedRake,
 * which returns the state to Walking. While the state is Raking, walking, gravity and new rakes
 * are all skipped. Movement stays idle until SetInput supplies an input source.
 */
using PlayerInput;
using System.Collections.Generic;
using UnityEngine;

[SelectionBase]
public class PlayerController : MonoBehaviour {
	public float Speed = 5f;
	public float Gravity = 7f;

	public float RunCycleTime = 0.8f;
	public float RunFrameTime = 0.3f;
	public float RunFrameSpeedBoost = 1.4f;

	public float PushRadius = 0.6f;
	public float PushForce = 300;
	public float PushPower = 2;

	public float TimeToPushRake = 0.3f;
	Vector3 rakeDir = new Vector3();
	public float RakeBackDist = 0.8f;
	public float RakeBackTime = 0.2f;
	Vector3 rakeBackStart = new Vector3();
	Vector3 rakeBackEnd = new Vector3();
	public float RakeReachDist = 0.6f;
	public float RakeReachRadius = 0.6f;

	public float RakeFlyForce = 100;

	Vector3 oldPos = new Vector3();

	State state;
	CharacterController charC;
	AnimationHandler anim;
	float velY;
	float runCycle;

	float rakeTime;
	SimpleTimer rakeTimer;
	SimpleTween rakeBackTween;

	InputSource<PlayerController> input;
	InputManager.PlayerInfo playerInfo;

	void Start () {
		charC = GetComponent<CharacterController>();
		anim = GetComponent<AnimationHandler>();
		rakeTimer = new SimpleTimer();
		rakeBackTween = new SimpleTween();

		oldPos = transform.position;
	}
	void Update () {
		Vector3 moveVec = new Vector3();
		// moveVec starts at zero, so stick input is applied only while grounded and walking, and
		// an airborne player gets no horizontal motion.
		if (input != null && charC.isGrounded &&
			state == State.Walking) {
			// Horizontal movement
			moveVec.x = input.Axis(InputSource<PlayerController>.InputAxis.MoveX);
			moveVec.z = input.Axis(InputSource<PlayerController>.InputAxis.MoveY);
			if(moveVec.magnitude > 0.3f) {
				moveVec.Normalize();
				float curSpeed = Speed;
				// The run cycle is split into a boosted stride and a normal one. With the defaults
				// 0.8 and 0.3, the first 0.3 s of each 0.8 s cycle moves at 5 × 1.4 = 7 and shows
				// frame 1; the remaining 0.5 s moves at 5 and shows frame 0.
				if(runCycle < RunFrameTime) {
					curSpeed *= RunFrameSpeedBoost;
				}
				moveVec *= curSpeed;

				// The angle of the move vector, brought into [0, 2π), picks one of four diagonal
				// facings. For example, stick (1, 1) gives π/4, which is UpRight, and (-1, -0.5)
				// gives about 3.6 rad, which is DownLeft.
				float dir = Mathf.Atan2(moveVec.z, moveVec.x);
				if (dir < 0)
					dir += Mathf.PI * 2;
				if (dir < Mathf.PI / 2)
					anim.SetDir(AnimationHandler.Direction.UpRight);
				if (dir < Mathf.PI && dir >= Mathf.PI / 2)
					anim.SetDir(AnimationHandler.Direction.UpLeft);
				if (dir < 3 * Mathf.PI / 2 && dir >= Mathf.PI)
					anim.SetDir(AnimationHandler.Direction.DownLeft);
				if (dir >= 3 * Mathf.PI / 2)
					anim.SetDir(AnimationHandler.Direction.DownRight);

				// update run cycle
				runCycle += Time.deltaTime;
				// Keeps runCycle in [0, RunCycleTime) even when one long frame adds more than a
				// whole cycle.
				while(runCycle >= RunCycleTime) {
					runCycle -= RunCycleTime;
				}
				int curFrame = runCycle < RunFrameTime ? 1 : 0;
				anim.SetFrame(curFrame);
			}
			else {
				moveVec.x = 0;
				moveVec.z = 0;
				anim.SetFrame(0);	// stand still
				runCycle = 0;
			}
		}


		if (state == State.Walking) {
			// vertical movement
			moveVec.y = velY;
			// velY gathers gravity every walking frame and is zeroed after a grounded Move, so
			// falling speed builds only while airborne.
			velY -= Gravity * Time.deltaTime;

			// The layer is swapped only around the Move call, so whatever collision settings
			// belong to the no-collide layer govern the controller's sweep, while the rest of the
			// frame sees the normal layer.
			gameObject.layer = LayerMask.NameToLayer("player_controller_no_collide");
			charC.Move(moveVec * Time.deltaTime);
			gameObject.layer = LayerMask.NameToLayer("player_controller");
			if (charC.isGrounded) {
				velY = 0;
			}
		}

		// Dispace leafs that are close to player
		if((transform.position - oldPos).magnitude > 0.7f * Time.deltaTime) {
			int mask = LayerMask.GetMask("leaf");
			Collider[] colliders = Physics.OverlapSphere(transform.position, PushRadius, mask);
			foreach (var collider in colliders) {
				var leaf = collider.GetComponentInParent<LeafPhysics>();
				if (leaf != null) {
					Vector3 forceVec = leaf.transform.position - transform.position;
					float dist = forceVec.magnitude;
					// Force falls off with distance. With PushRadius 0.6 and PushPower 2, a leaf
					// 0.3 away gets (1 − 0.5)² = 0.25 of the maximum, and one at the edge gets 0.
					float magn = Mathf.Pow(1-dist / PushRadius, PushPower) * Time.deltaTime * PushForce;
					forceVec.y += Random.Range(0.4f, 1f);
					leaf.Body.AddForce(forceVec * (9f + Random.Range(0f, 9f)) * magn * Time.deltaTime * 60);
				}
			}
		}

		// Rake
		if (state == State.Walking) {
			rakeDir.x = input.Axis(InputSource<PlayerController>.InputAxis.RakeX);
			rakeDir.z = input.Axis(InputSource<PlayerController>.InputAxis.RakeY);
			// rakeTime measures how long the rake stick has been held past the 0.2 dead zone. A
			// value of -1 marks a rake that has already fired and blocks another until the stick
			// drops back under 0.2.
			if (rakeDir.magnitude < 0.2f) {
				rakeTime = 0;
			} else {
				if(rakeTime >= 0)
					rakeTime += Time.deltaTime;
			}
			// A rake fires only on a flick: the stick must pass 0.7 within TimeToPushRake (0.3 s)
			// of leaving the dead zone.
			if (rakeTime >= 0 && rakeDir.magnitude > 0.7f && rakeTime < TimeToPushRake) {
				state = State.Raking;

				// calculate direction
				float dir = Mathf.Atan2(-rakeDir.z, -rakeDir.x);
				if (dir < 0)
					dir += Mathf.PI * 2;

				AnimationHandler.Direction newDir = AnimationHandler.Direction.UpRight;
				if (dir < Mathf.PI / 2)
					newDir = AnimationHandler.Direction.UpRight;
				if (dir < Mathf.PI && dir >= Mathf.PI / 2)
					newDir = AnimationHandler.Direction.UpLeft;
				if (dir < 3 * Mathf.PI / 2 && dir >= Mathf.PI)
					newDir = AnimationHandler.Direction.DownLeft;
				if (dir >= 3 * Mathf.PI / 2)
					newDir = AnimationHandler.Direction.DownRight;

				rakeTime = -1;
				anim.SetState("Rake", newDir, 0);
				// The rake section runs only while Walking, so rakeDir stays frozen and Rake uses
				// the direction that started it.
				rakeTimer.Start(.15f, Rake);
			}
		}

		oldPos = transform.position;
	}

	void Rake() {
		Vector3 rakeDist = rakeDir * RakeBackDist;
		rakeBackStart = transform.position;
		// Move is used only to find how far the player can step back once collisions are resolved.
		// That end point is stored and the position restored, so the tween can animate the step
		// from start to end.
		charC.Move(rakeDist);
		rakeBackEnd = transform.position;
		transform.position = rakeBackStart;
		rakeBackTween.Init(UpdateRakeBack, SimpleTween.QuadEaseInOut, 0, 1, RakeBackTime);
		rakeBackTween.OnFinish = FinishedRake;

		// rakeee
		var leafs = new List<LeafPhysics>();
		int mask = LayerMask.GetMask("leaf");
		// The reach sphere sits RakeReachDist in front of the player along -rakeDir.
		var colliders = Physics.OverlapSphere(rakeBackStart - rakeDir * RakeReachDist, RakeReachRadius, mask);
		foreach(var collider in colliders) {
			LeafPhysics leaf = collider.GetComponentInParent<LeafPhysics>();
			if(leaf != null) {
				leafs.Add(leaf);
			}
		}
		foreach(var leaf in leafs) {
			// determine if pull or fly
			float isPull = Random.Range(0f, 1f);
			Vector3 startPos = leaf.transform.position;

			// Pull distance is the leaf's offset projected onto the reach direction, so moving it
			// along rakeDir by that amount brings it roughly level with the player's starting
			// position.
			float mag = Vector3.Dot(startPos - transform.position, -rakeDir);
			mag += Random.Range(-0.1f, 0.1f);

			Vector3 pull = rakeDir * mag;
			// About 80% of leaves are pulled: made kinematic, moved along the pull by a linear
			// tween lasting about RakeBackTime, then destroyed. The rest are flung.
			if(isPull < .8f) {
				leaf.Body.isKinematic = true;
				// PULL
				pull.x += Random.Range(-0.05f, 0.05f);
				pull.z += Random.Range(-0.05f, 0.05f);
				float endTime = RakeBackTime + Random.Range(-0.04f, 0.04f);
				var pullTween = new SimpleTween(val => {
					leaf.transform.position = startPos + pull * val;
				}, SimpleTween.TweenType.EaseLinear, 0, 1, endTime);
				pullTween.OnFinish = () => {
					GameObject.Destroy(leaf.gameObject);
				};
			} else {
				// FLY
				pull.Normalize();
				// Flung leaves get the normalised direction tilted by up to 30° on each axis and
				// lifted by 0.3 before the impulse.
				pull = Quaternion.Euler(Random.Range(-30, 30), Random.Range(-30, 30), Random.Range(-30, 30)) * pull;
				pull.y += 0.3f;
				leaf.Body.AddForce(pull * RakeFlyForce, ForceMode.Impulse);
			}
		}
	}
	void FinishedRake() {
		state = State.Walking;
		// Keeps the current facing and frame while switching back to the standing animation.
		anim.SetState("Stand", anim.Dir, anim.Frame);
	}
	void UpdateRakeBack(float val) {
		Vector3 pos = transform.position;
		// Only x and z are interpolated, so the slide leaves the current height unchanged.
		pos.x = rakeBackStart.x * (1 - val) + rakeBackEnd.x * val;
		pos.z = rakeBackStart.z * (1 - val) + rakeBackEnd.z * val;
		transform.position = pos;
	}

	public void SetInput(InputSource<PlayerController> newPlayerInput, InputManager.PlayerInfo playerInfo) {
		input = newPlayerInput;
		this.playerInfo = playerInfo;
	}

	public enum State {
		Walking,
		Raking
	}
}
