/*
 * Drives a speedometer made of a speed text mesh, a unit label and an animated needle. The
 * needle's "normal" clip is frozen at speed 0 and positioned by setting its time to the clip
 * length times a speed fraction. Start reads the unit option from config, sets the initial texts,
 * plays "idle", finds the gear component if none is assigned, and registers the two jump handlers.
 * FixedUpdate refreshes the display only while the car reports it is landed. OnStartJumping shows
 * the car's maximum speed with a fast "idlemax" loop, and OnEndJumping returns the needle to the
 * car's current speed.
 */
using UnityEngine;

public class SpeedoMeter : MonoBehaviour {
    public GameCar car;
    public CarGear gear;
    public GameObject baseObject;
    public GameObject textSpeed;
    public GameObject textType;
    private TextMesh txtMeshSpeed;
    private TextMesh txtMeshType;

    private float targetSpeed;

    /// <summary>
    /// Overwritten in Start from the config option bit, so this default only applies before Start
    /// runs.
    /// </summary>
    private bool useMPH = true;

    /// <summary>
    /// The IsPlaying guard keeps repeated events from restarting "idlemax" and resetting its
    /// playback speed.
    /// </summary>
    private void OnStartJumping(Component sender) {
        if (car) {
            int mph = car.GetMaxMPH();
            if (!useMPH) {
                mph = car.GetMaxKMPH();
            }
            txtMeshSpeed.text = mph.ToString();
            baseObject.animation.Stop("normal");
            if (!baseObject.animation.IsPlaying("idlemax")) {
                baseObject.animation.Play("idlemax");
                baseObject.animation["idlemax"].speed = 10.0f;
            }
        }
    }

    private void OnEndJumping(Component sender) {
        if (car) {
            int mph = car.GetMPH();
            if (!useMPH) {
                mph = car.GetKMPH();
            }
            // A zero or negative reading leaves the previous text, which is still the maximum
            // shown by OnStartJumping.
            if (mph > 0) {
                txtMeshSpeed.text = mph.ToString();
            }            
            baseObject.animation.Stop("idlemax");
            if (!baseObject.animation.IsPlaying("normal")) {
                baseObject.animation.Play("normal");
                // Speed 0 freezes the clip so that setting time acts as a needle position. For
                // example, a 2 s clip with a speed factor of 0.5 puts the needle at 1 s.
                baseObject.animation["normal"].speed = 0.0f;
                float time = baseObject.animation["normal"].length * car.GetSpeedFactor();
                baseObject.animation["normal"].time = time;
            }
        }
    }

    // Use this for initialization
    void Start() {

        TheGame._Config config = TheGame.Instance.GetConfig();
        // Bitwise test: any nonzero result of the AND means the mph flag is set.
        if (0 < (config.options & TheGame.AppOptions_SpdMPH)) {
            useMPH = true;
        } else {
            useMPH = false;
        }

        if (textSpeed) {
            txtMeshSpeed = (TextMesh)textSpeed.GetComponent(typeof(TextMesh));
            if (txtMeshSpeed) {
                txtMeshSpeed.text = "0";
            }
        }
        if (textType) {
            txtMeshType = (TextMesh)textType.GetComponent(typeof(TextMesh));
            if (txtMeshType) {
                if (useMPH) {
                    txtMeshType.text = "mph";
                } else {
                    txtMeshType.text = "km/h";
                }
            }
        }
        if (baseObject) {
            baseObject.animation.Play("idle");
            baseObject.animation["idle"].speed = 15.0f;
        }

        // Falls back to a scene lookup of the "GameCar" object and its "GearBox" child when no
        // gear is assigned.
        if (null == gear) {
            GameObject gameCar = Helpers.GetGameObjByName("GameCar");
            if (gameCar) {
                GameObject gearBox = Helpers.GetGameObjectInChild(gameCar, "GearBox");
                if (gearBox) {
                    gear = gearBox.GetComponent<CarGear>();
                }
            }
        }
        // Handlers are registered by method-name strings, so renaming either method requires
        // changing these strings too.
        EventsManager.Instance.AddListener(this, "OnStartJumping");
        EventsManager.Instance.AddListener(this, "OnEndJumping");
    }

    void FixedUpdate() {
        if (car) {
            if (car.IsLanded()) {
                // Until the gear is started, only the needle is moved and the early return leaves
                // the speed text unchanged.
                if (!gear.IsStarted()) {
                    // The frame that starts "normal" only freezes it, and scrubbing begins on the
                    // next fixed step.
                    if (!baseObject.animation.IsPlaying("normal")) {
                        baseObject.animation.Stop("idle");
                        baseObject.animation.Play("normal");
                        baseObject.animation["normal"].speed = 0.0f;
                    } else {
                        float time = baseObject.animation["normal"].length * gear.SpeedScalar();
                        baseObject.animation["normal"].time = time;

                        DebugText.Instance.print("speed time : " + time.ToString() + ", " + baseObject.animation["normal"].time.ToString());
                    }
                    return;
                }

                int mph = gear.GetMPH();
                if (!useMPH) {
                    mph = gear.GetKMPH();
                }
                // A negative gear speed is displayed as "R" instead of a number.
                if (mph < 0) {
                    txtMeshSpeed.text = "R";
                } else {
                    txtMeshSpeed.text = mph.ToString();
                }
                // At or below 0.025 the needle falls back to "idle". Within 0.0333 of CurrentMax
                // it switches to "idlemax": with a max of 0.5, any speed above 0.4667 triggers it.
                if (gear.CurrentSpeed() > 0.025f) {
                    if (gear.CurrentSpeed() > (gear.CurrentMax() - 0.0333f)) {
                        if (!baseObject.animation.IsPlaying("idlemax")) {
                            baseObject.animation.Stop("normal");
                            baseObject.animation["idlemax"].speed = 20.0f;
                            baseObject.animation.Play("idlemax");
                        }
                    } else {
                        if (!baseObject.animation.IsPlaying("normal")) {
                            baseObject.animation.Stop("idle");
                            baseObject.animation.Play("normal");
                            baseObject.animation["normal"].speed = 0.0f;
                        } else {
                            float time = baseObject.animation["normal"].length * gear.SpeedScalar();
                            baseObject.animation["normal"].time = time;

                            DebugText.Instance.print("speed time : " + time.ToString() + ", " + baseObject.animation["normal"].time.ToString());
                        }
                    }
                    
                } else {
                    // Restores the 15x idle rate that Start also uses.
                    if (!baseObject.animation.IsPlaying("idle")) {
                        baseObject.animation.Stop("normal");
                        baseObject.animation["idle"].speed = 15.0f;
                        baseObject.animation.Play("idle");
                    }
                }                
            }
        }
    }
}
