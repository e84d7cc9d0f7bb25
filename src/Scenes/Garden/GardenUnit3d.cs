/*
 * Drives a garden character in 3D as a per-frame state machine and forwards the result to its 2D
 * GardenUnit. Execute runs the current AIState once, picks the next one, and then calls
 * UpdatePosture so the sprite follows this transform and direction. Most behaviours are a setup
 * state that runs for one frame (animation, delay, agent), followed by an "-ing" state that polls
 * or counts down, usually handing off to Walk. GardenManager reserves and releases place spots by
 * id and supplies nearby characters to look at. SetAIState lets the 2D unit force a state on tap
 * or drag.
 */
using System;
using System.Collections.Generic;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.AI;

namespace Scenes.Garden {
    public class GardenUnit3d : GardenObject3d {

        public enum AIState {
            Stay         = 0,
            Staying      = 1,
            StayEvade    = 2,
            StayEvading  = 3,
            Walk         = 4,
            Walking      = 5,
            Walkend      = 6,
            Attack       = 7,
            Attacking    = 8,
            Sit          = 9,
            Sitting      = 10,
            SitOpposite  = 11,
            SittingOpposite  = 12,
            Banzai           = 13,
            Banzaing         = 14,
            Surprise         = 15,
            Surprising       = 16,
            SurpriseDone     = 17,
            Transport        = 18,
            Transported      = 19,
            ApDance         = 20,
            ApDancing       = 21,
            ApDanced        = 22,
        }

        /// <summary>
        /// NONE lets UpdatePosture derive the sprite facing from the transform's yaw. The other
        /// values fix the facing and are copied from a reserved spot.
        /// </summary>
        public enum Direction {
            NONE       = 0,
            RIGHT_DOWN = 1,
            RIGHT_UP   = 2,
            LEFT_DOWN  = 3,
            LEFT_UP    = 4,
        }

        GardenManager _manager;

        NavMeshAgent  _agent;

        GardenUnit _gu2d;

        AIState _aiState;

        Direction _direction;

        /// <summary>
        /// A countdown in seconds shared by every timed state. StayEvading keeps counting down the
        /// value set by Stay.
        /// </summary>
        float _delay;

        Vector3 _walkingVelocity;

        Vector3 _jumpingVelocity;

        /// <summary>
        /// -1 means no spot is reserved. The other spot fields are filled by ReservePlaceSpot
        /// through out parameters.
        /// </summary>
        int _spotId;
        Vector3 _spotPosition;
        Quaternion _spotRotation;
        Direction _reservedSpotDerection;
        GardenBuilding3d _spotBuilding3d;

        /// <summary>
        /// The unit currently looked at, the seconds of interest left while it is farther than 3
        /// units, and the time it has stayed within 2 units.
        /// </summary>
        GardenUnit3d _lookGU3d;
        float _interestTime;
        float _stayLookTime;
        int _haveAp;
        public int haveAp{
            get{ return _haveAp;}
        }

        void Start() {
            this._agent = this.GetComponent< NavMeshAgent >();
            // The agent does not rotate the unit; updateRotation, LookAtCC3d and the spot rotation
            // set facing instead.
            this._agent.updateRotation = false;
        }

        public void Initialize(GardenManager manager, GardenUnit gu2d, UnitVO unitVO, Vector3 position, Quaternion rotation,int haveAp) {
            Initialize(unitVO.name, position, rotation);

            this._manager = manager;

            this._gu2d = gu2d;

            this._spotId = -1;

            this._haveAp = haveAp;

            // With no AP, Range(0, 2) returns 0 or 1, for an even chance of Stay or Walk. With AP,
            // the unit loops its dance until tapped.
            this._aiState = haveAp == 0 ? 
                (UnityEngine.Random.Range(0, 2) == 0 ? AIState.Stay : AIState.Walk) : 
                AIState.ApDance;
        }

        public override void Execute() {
            // Defaulting to the current state keeps states that never assign nextState, such as
            // Transport, in place until SetAIState changes them.
            AIState nextState = this._aiState;
            switch (this._aiState) {
                case AIState.Stay:
                {
                    this._gu2d.SetAnimCommand("stay");
                    this._delay = UnityEngine.Random.Range(5.0f, 10.0f);
                    this._lookGU3d = null;
                    this._stayLookTime = 0.0f;
                    EnableUpdatePosition(false);

                    nextState = AIState.Staying;
                    break;
                }

                // Distances are squared: below 0.25 (0.5 units) the unit evades, and within 4 (2
                // units) for more than 2 seconds it cheers. Either break skips the delay countdown
                // for that frame.
                case AIState.Staying:
                    if (SearchLookAtTarget()) {
                        this._stayLookTime = 0.0f;
                    }
                    if (this._lookGU3d) {
                        LookAtCC3d();
                        float distance = DistanceSqr();
                        if (distance < 0.5f * 0.5f) {
                            nextState = AIState.StayEvade;
                            break;
                        }
                        if (distance < 2.0f * 2.0f) {
                            this._stayLookTime += Time.deltaTime;
                            if (this._stayLookTime > 2.0f) {
                                nextState = AIState.Banzai;
                                break;
                            }
                        }
                    }
                    this._delay -= Time.deltaTime;
                    if (this._delay <= 0.0f) {
                        nextState = AIState.Walk;
                    } else {
                        nextState = this._aiState;
                    }
                    break;

                // Any previous spot is released first. Range(0, 3) == 0 gives a one-in-three
                // chance of trying a reservation, and a result of -1 falls back to a random point
                // up to 8 units from the parent, rotated into the parent's frame.
                case AIState.Walk:
                    this._gu2d.SetAnimCommand("walk");
                    this._manager.ReleasePlaceSpot(this._spotId);
                    EnableUpdatePosition(true);
                    this._direction = Direction.NONE;
                    if (UnityEngine.Random.Range(0, 3) == 0) {
                        this._spotId = this._manager.ReservePlaceSpot(this._spotId, out this._spotPosition, out this._spotRotation, out this._spotBuilding3d, out this._reservedSpotDerection);
                    } else {
                        this._spotId = -1;
                    }
                    if (this._spotId == -1) {
                        Vector2 v = UnityEngine.Random.insideUnitCircle * 8.0f;
                        Vector3 v2 = new Vector3(v.x, 0, v.y);
                        this._agent.SetDestination(this.transform.parent.rotation * v2 + this.transform.parent.position);
                    } else {
                        this._agent.SetDestination(this._spotPosition);
                    }
                    nextState = AIState.Walking;
                    break;

                case AIState.Walking:
                    updateRotation();
                    if (checkArrivedPoint( 0.5f )) {
                        nextState = AIState.Walkend;
                    } else {
                        nextState = this._aiState;
                    }
                    break;

                // With a reserved spot, rotation snaps to the spot's rotation. The next state is
                // chosen only once squared speed is below 0.0001 (speed under 0.01), based on the
                // spot building's action. An action not listed here keeps the unit waiting in
                // Walkend.
                case AIState.Walkend:
                    updateRotation();
                    if (this._spotId != -1) {
                        this.transform.rotation = this._spotRotation;
                    }
                    if (Vector3.SqrMagnitude( this._agent.velocity ) < 0.0001f) {
                        if (this._spotBuilding3d == null || this._spotBuilding3d.gardenObjectVO.action == GardenObjectVO.ACTION.NONE) {
                            nextState = AIState.Stay;
                        } else if (this._spotBuilding3d.gardenObjectVO.action == GardenObjectVO.ACTION.SIT) {
                            nextState = AIState.Sit;
                        } else if (this._spotBuilding3d.gardenObjectVO.action == GardenObjectVO.ACTION.ATTACK) {
                            nextState = AIState.Attack;
                        } else if (this._spotBuilding3d.gardenObjectVO.action == GardenObjectVO.ACTION.SIT_OPPOSITE) {
                            nextState = AIState.SitOpposite;
                        } else {
                            nextState = this._aiState;
                        }
                    } else {
                        nextState = this._aiState;
                    }
                    break;

                case AIState.Attack:
                    // The building is passed along so the 2D unit can shake it from its attack
                    // callback.
                    this._gu2d.SetAnimCommand("attack", _spotBuilding3d);
                    this._direction = this._reservedSpotDerection;
                    this._delay = UnityEngine.Random.Range(10.0f, 20.0f);
                    nextState = AIState.Attacking;
                    break;

                case AIState.Attacking:
                    this._delay -= Time.deltaTime;
                    if (this._delay <= 0.0f) {
                        nextState = AIState.Walk;
                        this._direction = Direction.NONE;
                    } else {
                        nextState = this._aiState;
                    }

                    // Clearing the building here leaves the 2D unit's own reference untouched,
                    // since SetAnimCommand is not called again while Attacking. The next Walkend
                    // without a new reservation then goes to Stay.
                    this._spotBuilding3d = null;
                    break;

                case AIState.Sit:
                    this._gu2d.SetAnimCommand("down");
                    this._direction = this._reservedSpotDerection;
                    // Sit falls back to LEFT_DOWN when the spot has no direction. SitOpposite has
                    // no such fallback, so NONE leaves facing to the transform's yaw.
                    if (this._direction == Direction.NONE) this._direction = Direction.LEFT_DOWN;
                    this._delay = UnityEngine.Random.Range(15.0f, 30.0f);
                    nextState = AIState.Sitting;
                    break;

                case AIState.Sitting:
                    this._delay -= Time.deltaTime;
                    if (this._delay <= 0.0f) {
                        nextState = AIState.Walk;
                        this._direction = Direction.NONE;
                    } else {
                        nextState = this._aiState;
                    }
                    this._spotBuilding3d = null;
                    break;

                case AIState.SitOpposite:
                    this._gu2d.SetAnimCommand("down");
                    this._direction = this._reservedSpotDerection;
                    this._delay = UnityEngine.Random.Range(15.0f, 30.0f);
                    nextState = AIState.SittingOpposite;
                    break;

                case AIState.SittingOpposite:
                    this._delay -= Time.deltaTime;
                    if (this._delay <= 0.0f) {
                        nextState = AIState.Walk;
                        this._direction = Direction.NONE;
                    } else {
                        nextState = this._aiState;
                    }
                    this._spotBuilding3d = null;
                    break;

                // The destination mirrors the other unit through this one: for example, self at
                // (1,0,0) and other at (0,0,0) gives (2,0,0). This state is reached only when
                // DistanceSqr is below 0.25, and DistanceSqr returns 10000 without a target, so
                // _lookGU3d is set here.
                case AIState.StayEvade:
                    this._gu2d.SetAnimCommand("walk");

                    EnableUpdatePosition(true);

                    Vector3 evadePointer = this.transform.position - this._lookGU3d.transform.position + this.transform.position;
                    this._agent.SetDestination(evadePointer);

                    nextState = AIState.StayEvading;
                    break;

                // Unlike Staying, both distance checks run in the same frame, and a Banzai result
                // overrides StayEvade. The animation switches back to "stay" once within 0.01 of
                // the destination.
                case AIState.StayEvading:
                    SearchLookAtTarget();
                    LookAtCC3d();
                    if (checkArrivedPoint( 0.01f )) {
                        this._gu2d.SetAnimCommand("stay");
                    }

                    this._delay -= Time.deltaTime;
                    if (this._delay <= 0.0f) {
                        nextState = AIState.Walk;
                    } else {
                        float distance = DistanceSqr();

                        if (distance < 0.5f * 0.5f) {
                            nextState = AIState.StayEvade;
                        }

                        if (distance < 2.0f * 2.0f) {
                            this._stayLookTime += Time.deltaTime;
                            if (this._stayLookTime > 2.0f) {
                                nextState = AIState.Banzai;
                            }
                        }
                    }
                    break;

                // "item" plays only when the two forwards differ by more than about 60° (dot below
                // 0.5); otherwise the previous command keeps playing. Entry requires a distance
                // below 4, so a target exists.
                case AIState.Banzai:

                    if (Vector3.Dot(this.transform.forward, this._lookGU3d.transform.forward) < 0.5f) {
                        this._gu2d.SetAnimCommand("item");
                    }
                    this._delay = UnityEngine.Random.Range(5.0f, 10.0f);
                    EnableUpdatePosition(false);

                    nextState = AIState.Banzaing;
                    break;

                case AIState.Banzaing:
                    LookAtCC3d();
                    // The cheer is abandoned when the other unit moves beyond 3 units (squared
                    // distance 9).
                    if (DistanceSqr() > 3.0f * 3.0f) {
                        EnableUpdatePosition(true);
                        nextState = AIState.Walk;
                    } else {
                        this._delay -= Time.deltaTime;
                        if (this._delay <= 0.0f) {
                            nextState = AIState.Walk;
                        }
                    }
                    break;

                // Turns 90° in yaw and starts a hop. Velocity is added per frame, not scaled by
                // time, while gravity subtracts 5 × deltaTime from it: at 60 fps that is about
                // 0.083 per frame, so the unit rises for about 6 frames.
                case AIState.Surprise:
                    Vector3 eulerAngles = this.transform.localRotation.eulerAngles + new Vector3(0, 90.0f, 0);
                    this.transform.localRotation = Quaternion.Euler(eulerAngles);
                    this._gu2d.SetAnimCommand("stay");
                    this._jumpingVelocity = new Vector3(0, 0.5f, 0);
                    EnableUpdatePosition(false);

                    nextState = AIState.Surprising;
                    break;

                case AIState.Surprising:
                    Vector3 jumpingPosition = this.transform.localPosition + this._jumpingVelocity;
                    // On landing, height is clamped to 0 and "item" plays for 2.75 seconds before
                    // walking again.
                    if (jumpingPosition.y <= 0.0f) {
                        jumpingPosition.y = 0.0f;
                        this._delay = 2.75f;
                        this._gu2d.SetAnimCommand("item");
                        nextState = AIState.SurpriseDone;
                    }
                    this.transform.localPosition = jumpingPosition;
                    this._jumpingVelocity.y -= Time.deltaTime * 5.0f;
                    break;

                case AIState.SurpriseDone:
                    this._delay -= Time.deltaTime;
                    if (this._delay <= 0.0f) {
                        nextState = AIState.Walk;
                    } else {
                        nextState = this._aiState;
                    }
                    break;

                case AIState.Transport:
                    this._gu2d.SetAnimCommand("stay");
                    this._agent.isStopped = true;
                    this._agent.updatePosition = true;
                    break;

                case AIState.Transported:
                    nextState = AIState.Stay;
                    break;
                
                // Each pass turns 90° and waits 2 seconds, so ApDance and ApDancing alternate and
                // the unit keeps spinning until a tap sets ApDanced.
                case AIState.ApDance:
                {
                    Vector3 eulerAngles2 = this.transform.localRotation.eulerAngles + new Vector3(0, 90.0f, 0);
                    this.transform.localRotation = Quaternion.Euler(eulerAngles2);

                    this._gu2d.SetAnimCommand("item");
                    this._delay = 2f;
                    EnableUpdatePosition(false);

                    nextState = AIState.ApDancing;
                    break;
                }
                case AIState.ApDancing:
                    this._delay -= Time.deltaTime;
                    if(this._delay < 0f) {
                        this._delay = 0f;
                        nextState = AIState.ApDance;
                    }
                    break;

                case AIState.ApDanced:
                    nextState = AIState.Stay;
                    break;
            }

            this._aiState = nextState;
            // Runs on every frame, including the frame a state changes, so the sprite always
            // follows the latest transform.
            this._gu2d.UpdatePosture(this.gameObject.transform, this._direction);
        }

        /// <summary>
        /// Near-zero velocity is ignored so the unit does not snap to a zero-length look rotation,
        /// and the rotation is rewritten only when the velocity changes.
        /// </summary>
        void updateRotation() {
            if (Vector3.SqrMagnitude( this._agent.velocity ) < 0.0001f) return;
            if (this._walkingVelocity != this._agent.velocity) {
                this._walkingVelocity = this._agent.velocity;
                this.transform.rotation = Quaternion.LookRotation( this._agent.velocity );
            }
        }

        /// <summary>
        /// Also returns true when the path is partial or invalid or has no corners, so walking
        /// never waits forever on an unreachable target. Height is ignored by copying the corner's
        /// y.
        /// </summary>
        bool checkArrivedPoint(float distance) {
            if (this._agent.pathPending) return false;
            if (this._agent.pathStatus != NavMeshPathStatus.PathComplete) return true;
            if (this._agent.path.corners.Length == 0) return true;
            Vector3 a = this.transform.position;
            Vector3 b = this._agent.path.corners[ this._agent.path.corners.Length - 1];
            a.y = b.y;
            if (Vector3.SqrMagnitude( a - b ) < distance * distance) return true;
            return false;
        }

        /// <summary>
        /// Each frame turns a fraction of 7.5 × deltaTime of the remaining angle toward the target,
        /// about 0.125 at 60 fps.
        /// </summary>
        void LookAtCC3d() {
            if(this._lookGU3d){
                var rot = Quaternion.LookRotation(this._lookGU3d.transform.position - this.transform.position);
                this.transform.rotation = Quaternion.Slerp(this.transform.rotation, rot, Time.deltaTime * 7.5f);
            }
        }

        /// <summary>
        /// Returns the squared horizontal distance. Without a target it returns 10000, above every
        /// threshold used (0.25, 4 and 9), so nothing reacts.
        /// </summary>
        float DistanceSqr() {
            if(this._lookGU3d){
                var src = this._lookGU3d.transform.position;
                var tar = this.transform.position;
                src.y = tar.y;
                return Vector3.SqrMagnitude(src - tar);
            }
            return 10000f;
        }

        /// <summary>
        /// Acts only on a change. Disabling also stops the agent and clears its path, so it does
        /// not resume an old destination when enabled again.
        /// </summary>
        void EnableUpdatePosition(bool flag) {
            if (this._agent.updatePosition != flag) {
                this._agent.updatePosition = flag;
                if (flag) {
                    this._agent.isStopped = false;
                } else {
                    this._agent.isStopped = true;
                    this._agent.ResetPath();
                }
            }
        }

        /// <summary>
        /// Interest decays only while the target is farther than 3 units. When it runs out, or
        /// there is no target, the manager is queried with a 2.0 range, which can also return null.
        /// The result is true whenever the target changed.
        /// </summary>
        bool SearchLookAtTarget() {
            var oldGU3d = this._lookGU3d;
            if (this._lookGU3d && Vector3.SqrMagnitude(this._lookGU3d.transform.position - this.transform.position) > 3.0f * 3.0f) {
                this._interestTime -= Time.deltaTime;
            }
            if (this._lookGU3d == null || this._interestTime < 0) {
                this._lookGU3d = this._manager.GetNearCharChip3d(this, 2.0f);
                if (this._lookGU3d) {
                    this._interestTime = 1.0f;
                }
            }
            return oldGU3d != this._lookGU3d;
        }

        /// <summary>
        /// Overwrites the state directly; the state's setup step runs on the next Execute.
        /// </summary>
        public void SetAIState(AIState state) {
            this._aiState = state;
        }

        /// <summary>
        /// When the building at this unit's reserved spot changes, the unit drops the reservation
        /// and restarts from Stay.
        /// </summary>
        public void OnChangeGardenBuilding(List< int > spotIds) {
            if (spotIds.Contains(this._spotId)) {
                SetAIState(AIState.Stay);
                this._spotId = -1;
                Debug.Log( "motionCanceled" );
            }
        }
    }
}
