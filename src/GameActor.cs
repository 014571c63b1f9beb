/*
 * A walking CharacterController actor that steps along path nodes at a fixed horizontal speed
 * under gravity. It optionally jumps at each node and switches between Walk, Jump and Idle
 * animations. Update stops all motion once the linked EmotionMonster is killed. Otherwise
 * UpdateMotion sets horizontal velocity and vertical intent, and ProcessMotion adds gravity and
 * moves. NearestNode, run when followingPath is set true, and NextPathNode share the node indices
 * and direction flags.
 */
using UnityEngine;
using Gallanix.PlatformSystem;
using System;
using TelneRen.Spine;

[Serializable]
public class GameActor : MonoBehaviour
{
    /// <summary>
    /// Must be assigned: Update reads its killed flag every frame.
    /// </summary>
    public EmotionMonster emotimonster;
    
    private PathManager _pathManager;

    [HideInInspector] public Transform myTransform;

    [HideInInspector] public CharacterController actorController;

    public ActorMotionSet motionSet;

    /// <summary>
    /// X is rebuilt every frame by FollowTarget; Y carries the vertical speed from one frame to the
    /// next.
    /// </summary>
    [HideInInspector] public Vector3 moveVector;

    private float _verticalVelocity;
    /// <summary>
    /// Set when a node jump starts; the first grounded frame afterwards clears it and returns to
    /// Walk.
    /// </summary>
    private bool _jumping;
    
    
    
    public ActorPathSet pathSet;

    [HideInInspector] public PathManager.ActorPath actorPath;

    private bool _followingPath;
    private int _targetNode = 0;

    private int _exitNode = 0;
    private int _resumeNode = 0;
    private float _distance = 0;

    private float _reciprocalDistance = 0;
    private float _lastDistance = 100000f;

    private Vector3 _currentNodePosition;

    private bool _onGeneralPath;
    private bool _generalPathDirection;

    void Awake()
    {
        myTransform = transform;
        actorController = GetComponent<CharacterController>();
        _pathManager = FindObjectOfType<PathManager>();
    }

    void Start()
    {
        if (pathSet.usePath)
        {
            actorPath = _pathManager.stagePaths[pathSet.pathNumber];
        }
        // Without usePath the setter turns following back off and the actor stays in place under
        // gravity, playing Idle.
        followingPath = true;
        
        if (motionSet.animationTarget != null)
        {
            if (pathSet.usePath)
            {
                motionSet.animationTarget.Play(0, "Walk", 1f, true);
            }
            else
            {
                motionSet.animationTarget.Play(0, "Idle", 1f, true);
            }
        }
    }

    /// <summary>
    /// Once killed, gravity also stops, so the actor freezes where it is.
    /// </summary>
    private void Update()
    {
        if (emotimonster.killed)
        {
            return;
        }
        UpdateMotion();
        ProcessMotion();
    }

    private void UpdateMotion()
    {
        // Vertical speed carries over; x starts at zero, so an actor not following a path does not
        // move sideways.
        _verticalVelocity = moveVector.y;
        moveVector = Vector3.zero;

        if (_jumping && actorController.isGrounded)
        {
            _jumping = false;
            if (motionSet.animationTarget != null)
            {
                motionSet.animationTarget.Play(0, "Walk", 1f, true);
            }
        }
        
        if (followingPath)
        {
            // Arrival is measured in x and y, so a node's height above the actor counts toward
            // distanceToNode.
            if (FollowTarget(_currentNodePosition) < pathSet.distanceToNode)
            {
                NextPathNode();
                if (pathSet.jumpOnNode)
                {
                    // The jump replaces the current vertical speed instead of adding to it.
                    _verticalVelocity = motionSet.jumpForce;
                    _jumping = true;
                    if (motionSet.animationTarget != null)
                    {
                        motionSet.animationTarget.Play(0, "Jump", 1f, false);
                        Debug.Log("jump anim");
                    }
                }
            }
        }
    }

    private void ProcessMotion()
    {
        // Joins this frame's horizontal speed with the carried or jump vertical speed before
        // gravity is added.
        moveVector = new Vector3(moveVector.x, _verticalVelocity, 0);
        ApplyGravity();
        // movex actor via controller
        actorController.Move(moveVector * Time.deltaTime);

    }

    /// <summary>
    /// With Gravity 21 and dt 0.02, y drops by 0.42 per frame while it is above -20, so -19.8 can
    /// become -20.22. When grounded, y is clamped to -1.
    /// </summary>
    private void ApplyGravity()
    {
        if (moveVector.y > -motionSet._terminalVelocity)
            moveVector = new Vector3(moveVector.x, moveVector.y - motionSet.Gravity * Time.deltaTime, 0);
        if (actorController.isGrounded)
            if (moveVector.y < -1)
                moveVector = new Vector3(moveVector.x, -1, 0);
    }

    /// <summary>
    /// Horizontal only: x becomes speed times ±1 and y is kept. A target with dx 0 counts as left.
    /// Returns the x–y distance before moving and mirrors localScale.x to face the target.
    /// </summary>
    public float FollowTarget(Vector3 targetPos)
    {
        Vector2 target = new Vector2(targetPos.x, targetPos.y);
        Vector2 enemy = new Vector2(myTransform.position.x, myTransform.position.y);
        float tmpDistance = Vector2.Distance(enemy, target);

        float dir = target.x - enemy.x;
        if (dir > 0)
        {
            dir = 1f;
        }
        else
        {
            dir = -1f;
        }

        moveVector = new Vector3(motionSet.speed * dir, moveVector.y, 0);

        myTransform.localScale = new Vector3(-dir, 1, 1);

        return tmpDistance;
    }

    /// <summary>
    /// Every assignment of true reruns NearestNode from the current position.
    /// </summary>
    public bool followingPath
    {
        get { return _followingPath; }

        set
        {
            _followingPath = value;
            if (_followingPath)
            {
                if (pathSet.usePath)
                    NearestNode();
                else
                    _followingPath = false;
            }
        }
    }

    /// <summary>
    /// Own path: pingPong bounces (4 nodes: 0,1,2,3,2,1,0), pathDirrection true loops 3→0, and
    /// false loops 0→3. On the general path it moves in _generalPathDirection, bouncing at the
    /// ends, until the node just reached is _exitNode, then resumes its own path at _resumeNode.
    /// </summary>
    void NextPathNode()
    {
        if (!_onGeneralPath)
        {
            if (pathSet.pingPong)
            {
                if (_pingPongDirrecction)
                {
                    if (_targetNode + 1 >= actorPath.path.Count)
                    {
                        _targetNode--;
                        _pingPongDirrecction = false;
                    }
                    else
                    {
                        _targetNode++;
                    }
                }
                else
                {
                    if (_targetNode - 1 < 0)
                    {
                        _targetNode++;
                        _pingPongDirrecction = true;
                    }
                    else
                    {
                        _targetNode--;
                    }
                }
            }
            else if (pathSet.pathDirrection)
            {
                if (_targetNode + 1 >= actorPath.path.Count) _targetNode = -1;
                _targetNode++;
            }
            else
            {
                if (_targetNode - 1 < 0) _targetNode = actorPath.path.Count;
                _targetNode--;
            }
            _currentNodePosition = _pathManager.stagePaths[pathSet.pathNumber].path[_targetNode];
        }
        else
        {
            if (_targetNode == _exitNode)
            {
                _targetNode = _resumeNode;
                _onGeneralPath = false;
            }
            else if (_generalPathDirection)
            {
                if (_targetNode + 1 >= _pathManager.generalPath.path.Count)
                {
                    _targetNode--;
                    _generalPathDirection = false;
                }
                else
                {
                    _targetNode++;
                }
            }
            else if (_targetNode - 1 < 0)
            {
                _targetNode++;
                _generalPathDirection = true;
            }
            else
            {
                _targetNode--;
            }
            _currentNodePosition = _onGeneralPath ? _pathManager.generalPath.path[_targetNode] : actorPath.path[_targetNode];
        }
    }

    /// <summary>
    /// Prefers the closest own-path node within 100 units. Otherwise it targets the nearest
    /// general-path node and records the closest own/general node pair as resume and exit. Equal
    /// distances keep the lower index.
    /// </summary>
    void NearestNode()
    {
        bool distanceCheck = false;
        _distance = 0;
        _lastDistance = 100;
        Vector2 target;
        Vector2 enemy;

        for (int i = 0; i < actorPath.path.Count; i++)
        {
            target = new Vector2(actorPath.path[i].x, actorPath.path[i].y);
            enemy = new Vector2(myTransform.position.x, myTransform.position.y);

            _distance = Vector2.Distance(enemy, target);
            _distance = Mathf.Abs(_distance);

            if (_distance < _lastDistance)
            {
                distanceCheck = true;
                _targetNode = i;
                _lastDistance = _distance;
                _onGeneralPath = false;
            }
        }

        if (!distanceCheck)
        {
            _lastDistance = 100000;
            for (int i = 0; i < _pathManager.generalPath.path.Count; i++)
            {
                target = new Vector2(_pathManager.generalPath.path[i].x, _pathManager.generalPath.path[i].y);
                enemy = new Vector2(myTransform.position.x, myTransform.position.y);

                _distance = Vector2.Distance(enemy, target);
                _distance = Mathf.Abs(_distance);

                if (_distance < _lastDistance)
                {
                    _targetNode = i;
                    _lastDistance = _distance;
                    _onGeneralPath = true;
                }
            }

            _lastDistance = 100000;

            // Checks every pair, so the cost is own count times general count.
            for (int i = 0; i < actorPath.path.Count; i++)
            {
                for (int j = 0; j < _pathManager.generalPath.path.Count; j++)
                {
                    target = new Vector2(actorPath.path[i].x, actorPath.path[i].y);
                    enemy = new Vector2(_pathManager.generalPath.path[j].x, _pathManager.generalPath.path[j].y);

                    _distance = Vector2.Distance(enemy, target);
                    _distance = Mathf.Abs(_distance);

                    if (_distance < _lastDistance)
                    {
                        _exitNode = j;
                        _resumeNode = i;
                        _lastDistance = _distance;
                    }
                }
            }

            // Moves up the indices when the exit lies above the start node; an equal index
            // switches to the own path on the next arrival.
            if (_exitNode > _targetNode)
            {
                _generalPathDirection = true;
            }
            else
            {
                _generalPathDirection = false;
            }

            _currentNodePosition = _pathManager.generalPath.path[_targetNode];
        }
        else
        {
            _currentNodePosition = _pathManager.stagePaths[pathSet.pathNumber].path[_targetNode];
        }
    }

    /// <summary>
    /// True means moving to higher indices; used only in pingPong mode.
    /// </summary>
    private bool _pingPongDirrecction = true;

    [Serializable]
    public class ActorMotionSet
    {
        /// <summary>
        /// Horizontal speed in units per second.
        /// </summary>
        public float speed;
        /// <summary>
        /// Upward speed set at each node when jumpOnNode is on.
        /// </summary>
        public float jumpForce;

        public float Gravity = 21.0f;
        /// <summary>
        /// Limit past which gravity stops adding fall speed.
        /// </summary>
        [Range(0, 100)] public float _terminalVelocity = 20.0f;
        /// <summary>
        /// Optional: when null, every animation call is skipped.
        /// </summary>
        public SpineAnimationPlayer animationTarget;
    }

    [Serializable]
    public class ActorPathSet
    {
        public bool usePath;
        public int pathNumber;
        public bool pathDirrection;
        public bool pingPong;
        public float distanceToNode;
        /// <summary>
        /// When true, every node arrival starts a jump.
        /// </summary>
        public bool jumpOnNode;
    }
}
