/*
 * Maps physical controllers to player characters. On Start, InputManager binds the first Xbox
 * controller to the PlayerController already in the scene. Each frame after that, it spawns a
 * player from PlayerPrefab when an unbound controller presses Start and a player slot is still
 * free. InputSource is the abstract per-device reader that PlayerController queries for named
 * buttons and axes. The keyboard/mouse and Xbox subclasses turn those names into Unity Input or
 * XCI calls. Each source also holds a target behaviour, and subclasses can react when it changes
 * through TargetUpdated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using XboxCtrlrInput;
using System.Linq;

namespace PlayerInput {
	public class InputManager : MonoBehaviour {
		public PlayerController PlayerPrefab;
		public enum UICorner {
			TopLeft,
			TopRight,
			BottomLeft,
			BottomRight
		}

		public struct PlayerInfo {
			public int ID;
		}
		/// <summary>
		/// Four player slots, so at most four players can be registered. PlayerInfo is a struct, so
		/// usedPlayers compares slots by their ID value.
		/// </summary>
		public static readonly List<PlayerInfo> PotentialPlayers = new List<PlayerInfo> {
			new PlayerInfo {ID = 1},
			new PlayerInfo {ID = 2},
			new PlayerInfo {ID = 3},
			new PlayerInfo {ID = 4}
		};


		Dictionary<XboxController, InputSource<PlayerController>> controllersToInput = new Dictionary<XboxController, InputSource<PlayerController>>();
		HashSet<PlayerInfo> usedPlayers = new HashSet<PlayerInfo>();

		public System.Action OnPlayerAdded;

		void Start() {
			// new input test
			RegisterControllerToPlayer(XboxController.First, FindObjectOfType<PlayerController>(), PotentialPlayers[0]);
		}

		public IEnumerable<PlayerController> ActivePlayers {
			get {
				// Evaluated lazily, so enumerating it reflects the registrations at that moment.
				return controllersToInput.Values.Select(source => source.Target);
			}
		}

		void Update() {
			// new input test
			for (int i = (int)XboxController.First; i <= (int)XboxController.Fourth; i++) {
				XboxController controller = (XboxController)i;
				if (XCI.GetButtonDown(XboxButton.Start, controller) && !controllersToInput.ContainsKey(controller)) {
					PlayerInfo? unusedPlayer = null;
					// Slots are taken in list order, so the lowest free ID is assigned.
					foreach (var playerInfo in PotentialPlayers) {
						if (!usedPlayers.Contains(playerInfo)) {
							unusedPlayer = playerInfo;
							break;
						}
					}
					if (unusedPlayer.HasValue) {
						var newPlayer = Instantiate(PlayerPrefab).GetComponentInChildren<PlayerController>();
						RegisterControllerToPlayer(controller, newPlayer, unusedPlayer.Value);
					}
				}
			}
		}

		/// <summary>
		/// Dictionary.Add throws if the controller is already registered, which is why Update
		/// checks ContainsKey before calling this.
		/// </summary>
		public void RegisterControllerToPlayer(XboxController controller, PlayerController p, PlayerInfo newPlayerInfo) {
			var newSource = new XboxControllerInputSource<PlayerController>(controller);
			// The source is handed to the player before its target is set; SetTarget then fires
			// TargetUpdated for the new player.
			p.SetInput(newSource, newPlayerInfo);
			newSource.SetTarget(p);
			controllersToInput.Add(controller, newSource);
			usedPlayers.Add(newPlayerInfo);
			if (OnPlayerAdded != null)
				OnPlayerAdded();
		}

		void ResolutionChanged(int width, int height) {
			foreach(var c in controllersToInput.Values.Select(input => input.Target)) {
				
			}
		}
	}

	public abstract class InputSource<TTarget> where TTarget : MonoBehaviour {
		public enum InputButton {
			MenuSelect,
			MenuCancel
		}

		public enum InputAxis {
			MoveX,
			MoveY,
			MenuX,
			MenuY,
			RakeX,
			RakeY
		}

		TTarget target;

		public abstract bool ButtonPressedThisFrame(InputButton button);
		public abstract bool ButtonReleasedThisFrame(InputButton button);
		public abstract bool ButtonDown(InputButton button);
		public abstract float Axis(InputAxis axis);

		public void Vibrate(float time, float left, float right) {
			VibrateInternal(left, right);
			// The timer switches both motors off after time seconds.
			new SimpleTimer(time, () => VibrateInternal(0, 0));
		}

		public void SetTarget(TTarget target) {
			// TargetUpdated runs only when the target actually changes, so reassigning the same
			// one does nothing.
			if(this.target != target) {
				this.target = target;
				TargetUpdated(target);
			}
		}

		public TTarget Target {
			get {
				return target;
			}
		}

		protected virtual void TargetUpdated(TTarget target) { }
		/// <summary>
		/// Does nothing by default; sources that don't override it, such as the keyboard one,
		/// ignore Vibrate.
		/// </summary>
		protected virtual void VibrateInternal(float left, float right) { }
	}

	public class KeyboardMouseInputSource<TTarget> : InputSource<TTarget> where TTarget : MonoBehaviour {
		[System.Serializable]
		struct KeyboardAxis {
			public KeyCode Right;
			public KeyCode Up;
			public KeyCode Left;
			public KeyCode Down;
		}

		/// <summary>
		/// The button methods check the mouse map before this one, so a button mapped in both would
		/// follow the mouse. The mouse map is empty here.
		/// </summary>
		Dictionary<InputButton, KeyCode> buttonMappingKeyboard = new Dictionary<InputButton, KeyCode>() {
			{ InputButton.MenuSelect, KeyCode.Return },
			{ InputButton.MenuCancel, KeyCode.Escape }
		};
		Dictionary<InputButton, int> buttonMappingMouse = new Dictionary<InputButton, int>() { };

		KeyCode rangedActivateMapping = KeyCode.LeftShift;
		KeyCode fireMapping;

		KeyboardAxis moveAxis = new KeyboardAxis() {
			Right = KeyCode.D,
			Up = KeyCode.W,
			Left = KeyCode.A,
			Down = KeyCode.S
		};
		KeyboardAxis menuAxis = new KeyboardAxis() {
			Right = KeyCode.RightArrow,
			Up = KeyCode.UpArrow,
			Left = KeyCode.LeftArrow,
			Down = KeyCode.DownArrow
		};

		/// <summary>
		/// Scales the screen-space Y of the hero-to-mouse vector before normalising, so vertical
		/// mouse offsets count for less than horizontal ones.
		/// </summary>
		float perspectiveCorrectY = 0.7f;

		GameObject mouseCenterObject;

		protected override void TargetUpdated(TTarget target) {
			// The target's GameObject becomes the screen-space centre for the mouse direction.
			mouseCenterObject = target.gameObject;
		}

		public override float Axis(InputAxis axis) {
			switch (axis) {
				// Opposing keys cancel: holding both gives 1 + (-1) = 0. Rake axes fall through
				// the switch and read 0.
				case InputAxis.MoveX: return (Input.GetKey(moveAxis.Right) ? 1f : 0) + (Input.GetKey(moveAxis.Left) ? -1f : 0);
				case InputAxis.MoveY: return (Input.GetKey(moveAxis.Up) ? 1f : 0) + (Input.GetKey(moveAxis.Down) ? -1f : 0);
				case InputAxis.MenuX: return (Input.GetKey(menuAxis.Right) ? 1f : 0) + (Input.GetKey(menuAxis.Left) ? -1f : 0);
				case InputAxis.MenuY: return (Input.GetKey(menuAxis.Up) ? 1f : 0) + (Input.GetKey(menuAxis.Down) ? -1f : 0);
			}
			return 0;
		}

		Vector3 GetHeroToMouseVector() {
			if (mouseCenterObject == null)
				return new Vector3();
			var mouseScreen = Input.mousePosition;
			var centerWorld = mouseCenterObject.transform.position;
			// Camera.main needs a camera tagged MainCamera. The hero's world position is projected
			// to screen pixels so it can be compared with Input.mousePosition.
			Vector3 centerScreen = Camera.main.WorldToScreenPoint(centerWorld);
			var heroToMouse = mouseScreen - centerScreen;
			heroToMouse.y *= perspectiveCorrectY;
			return heroToMouse.normalized;
		}

		public override bool ButtonDown(InputButton button) {
			if (buttonMappingMouse.ContainsKey(button)) {
				return Input.GetMouseButton(buttonMappingMouse[button]);
			}
			if (buttonMappingKeyboard.ContainsKey(button)) {
				return Input.GetKey(buttonMappingKeyboard[button]);
			}
			return false;
		}
		public override bool ButtonPressedThisFrame(InputButton button) {
			if (buttonMappingMouse.ContainsKey(button)) {
				return Input.GetMouseButtonDown(buttonMappingMouse[button]);
			}
			if (buttonMappingKeyboard.ContainsKey(button)) {
				return Input.GetKeyDown(buttonMappingKeyboard[button]);
			}
			return false;
		}
		public override bool ButtonReleasedThisFrame(InputButton button) {
			if (buttonMappingMouse.ContainsKey(button)) {
				return Input.GetMouseButtonUp(buttonMappingMouse[button]);
			}
			if (buttonMappingKeyboard.ContainsKey(button)) {
				return Input.GetKeyUp(buttonMappingKeyboard[button]);
			}
			return false;
		}	

	}

	public class XboxControllerInputSource<TTarget> : InputSource<TTarget> where TTarget : MonoBehaviour {
		/// <summary>
		/// Fixed order of the four controller slots, exposed read-only through AllControllers.
		/// </summary>
		static List<XboxController> allControllers = new List<XboxController>() { XboxController.First , XboxController.Second, XboxController.Third, XboxController.Fourth}; 
		
		public static IEnumerable<XboxController> AllControllers {
			get {
				return allControllers;
			}
		}

		public XboxControllerInputSource(XboxController controller) {
			this.controller = controller;
		}

		public XboxController Controller {
			get {
				return controller;
			}
		}

		/// <summary>
		/// InputButton has only these two values and both are mapped, so the lookups below find
		/// every button.
		/// </summary>
		Dictionary<InputButton, XboxButton> buttonMapping = new Dictionary<InputButton, XboxButton>() {
			{ InputButton.MenuSelect, XboxButton.A },
			{ InputButton.MenuCancel, XboxButton.B }
		};

		/// <summary>
		/// Move and Menu axes both read the left stick, and rake reads the right stick. Every
		/// InputAxis value has an entry here, so the indexer in Axis always finds a match.
		/// </summary>
		Dictionary<InputAxis, XboxAxis> axisMapping = new Dictionary<InputAxis, XboxAxis>() {
			{ InputAxis.MenuX, XboxAxis.LeftStickX },
			{ InputAxis.MenuY, XboxAxis.LeftStickY },
			{ InputAxis.RakeX, XboxAxis.RightStickX },
			{ InputAxis.RakeY, XboxAxis.RightStickY },
			{ InputAxis.MoveX, XboxAxis.LeftStickX },
			{ InputAxis.MoveY, XboxAxis.LeftStickY }
		};

		XboxController controller;

		protected override void VibrateInternal(float left, float right) {
			XCI.SetVibration(controller, left, right);
		}

		public override bool ButtonPressedThisFrame(InputButton button) {
			return XCI.GetButtonDown(buttonMapping[button], controller);
		}
		public override bool ButtonReleasedThisFrame(InputButton button) {
			return XCI.GetButtonUp(buttonMapping[button], controller);
		}

		public override bool ButtonDown(InputButton button) {
			return XCI.GetButton(buttonMapping[button], controller);
		}

		public override float Axis(InputAxis axis) {
			// Reads the mapped stick axis from this source's own controller only, so each player's
			// source sees just its own pad.
			return XCI.GetAxis(axisMapping[axis], controller);
		}
	}
}
