/*
 * A CharacterController enemy that moves only in the x–y plane. Each frame, unless the GameManager
 * reports a battle, UpdateMotion fills moveVector and ProcessMotion applies it. Within 45 units of
 * the player it chases the player; otherwise it walks path nodes. NearestNode picks the starting
 * node whenever followingPath is set true, and NextPathNode advances from there. Both share
 * _targetNode, _onGeneralPath, _exitNode, _resumeNode and the direction flags. Start reads the
 * PathManager that Awake found, so the scene needs one, plus objects tagged Player and
 * GameManager.
 */
using UnityEngine;
using System;

namespace Gallanix
{
    [Serializable]
    public class GameGhost : MonoBehaviour
    {
        private PathManager _pathManager;
        [HideInInspector]
        public Transform myTransform;
        private GameManager _gameManagerObj;
        /// <summary>
        /// Looked up by the "GameManager" tag on first read and then cached; while no such object
        /// exists, it stays null and the search repeats on every read.
        /// </summary>
        private GameManager GameManagerObj
        {
            get
            {
                if (_gameManagerObj == null)
                {
                    GameObject gameManager = GameObject.FindWithTag("GameManager");
                    if (gameManager != null)
                    {
                        _gameManagerObj = gameManager.GetComponent<GameManager>();
                    }
                }
                return _gameManagerObj;
            }
        }
        [HideInInspector]
        public CharacterController actorController;
        [HideInInspector]
        public Transform _player;
        public ActorMotionSet motionSet;

        /// <summary>
        /// Velocity in units per second, because ProcessMotion scales it by deltaTime. UpdateMotion
        /// zeroes it each frame, so it is non-zero only when FollowTarget ran that frame.
        /// </summary>
        private Vector3 moveVector;

        private bool _onFight;
        private float _distanceToPlayer;
        /// <summary>
        /// Latched true once the player comes within 12 units. It is cleared, and the ghost sent
        /// back to its path start, when the player is later more than 25 but under 45 units away.
        /// </summary>
        private bool _beenNearPlayer;
        
        public ActorPathSet pathSet;
        [HideInInspector]
        public PathManager.ActorPath actorPath;

        private bool _followingPath;
        /// <summary>
        /// Indexes actorPath when _onGeneralPath is false and the PathManager's generalPath when it
        /// is true.
        /// </summary>
        private int _targetNode = 0;
        /// <summary>
        /// Index on the general path at which the ghost leaves it; set by NearestNode.
        /// </summary>
        private int _exitNode = 0;
        /// <summary>
        /// Index on the ghost's own path to continue from after reaching _exitNode.
        /// </summary>
        private int _resumeNode = 0;
        private float _distance = 0;

        private float _reciprocalDistance = 0;
        /// <summary>
        /// Running minimum used by NearestNode's searches; NearestNode resets it before each
        /// search.
        /// </summary>
        private float _lastDistance = 100000f;

        private Vector3 _currentNodePosition;

        private bool _onGeneralPath;
        private bool _generalPathDirection;

        /// <summary>
        /// FindGameObjectWithTag returns null when no object is tagged Player, and reading
        /// .transform then throws, so a Player-tagged object is required at Awake.
        /// </summary>
        void Awake()
        {
            _pathManager = FindObjectOfType<PathManager>();
            myTransform = transform;
            actorController = GetComponent<CharacterController>();
            _player = GameObject.FindGameObjectWithTag("Player").transform;
        }

        /// <summary>
        /// Setting followingPath true runs NearestNode only when usePath is on; otherwise the
        /// setter turns it back to false, so a ghost without a path never walks nodes.
        /// </summary>
        void Start()
        {
            if (pathSet.usePath)
            {
                actorPath = _pathManager.stagePaths[pathSet.pathNumber];
            }

            followingPath = true;
        }

        void Update()
        {
            // While a battle runs, the ghost is pinned each frame to node 0 of its stage path and
            // no motion is applied. This reads stagePaths[pathNumber] even when usePath is off.
            if (GameManagerObj.IsCurrentlyInBattle())
            {
                myTransform.position = _pathManager.stagePaths[pathSet.pathNumber].path[0];
                return;
            }
            else
            {
                UpdateMotion();
                ProcessMotion();
            }
        }

        private void UpdateMotion()
        {
            moveVector = Vector3.zero;
            
            // Measured in x and y only; the z difference is ignored.
            _distanceToPlayer = DistanceToPlayer();
            
            // Chase zone. If the player jumps from 20 to 50 units away in one frame, this branch
            // is skipped, so the reset below never fires and _beenNearPlayer stays true.
            if (_distanceToPlayer < 45f)
            {
                FollowTarget(_player.position);
                if (_distanceToPlayer < 12)
                {
                    _beenNearPlayer = true;
                }

                if (_beenNearPlayer && _distanceToPlayer > 25)
                {
                    _beenNearPlayer = false;
                    myTransform.position = _pathManager.stagePaths[pathSet.pathNumber].path[0];
                }
            }
            else
            {

                // _currentNodePosition is whatever node was targeted before a chase; it is not
                // recomputed when chasing ends.
                if (followingPath)
                {
                    // FollowTarget returns the distance measured before this frame's move. Once
                    // that distance is under distanceToNode, the next node becomes the target.
                    if (FollowTarget(_currentNodePosition) < pathSet.distanceToNode)
                    {
                        NextPathNode();
                    }
                }
            }
        }

        private void ProcessMotion()
        {
            // No gravity is applied; the controller moves only by the x–y velocity that
            // FollowTarget set.
            actorController.Move(moveVector * Time.deltaTime);
        }

        public float DistanceToPlayer()
        {
            Vector2 target = new Vector2(_player.position.x, _player.position.y);
            Vector2 enemy = new Vector2(myTransform.position.x, myTransform.position.y);
            return Vector2.Distance(enemy, target);
        }

        /// <summary>
        /// Steers at the target with per-axis speeds applied to the normalized direction. From
        /// (0,0) to (3,4) the direction is (0.6,0.8); with speedX 5 and speedY 2, moveVector is
        /// (3,1.6). Facing flips localScale.x to -dir. A target straight above or below (dx 0)
        /// counts as left, and y and z scale are forced to 1. Returns the distance before moving.
        /// </summary>
        public float FollowTarget(Vector3 targetPos)
        {
            Vector2 target = new Vector2(targetPos.x, targetPos.y);
            Vector2 enemy = new Vector2(myTransform.position.x, myTransform.position.y);
            float tmpDistance = Vector2.Distance(enemy, target);

            float dir = target.x - enemy.x;

            var direction = target - enemy;
            direction = direction.normalized;

            if (dir > 0)
            {
                dir = 1f;
            }
            else
            {
                dir = -1f;
            }

            moveVector = new Vector3(motionSet.speedX * direction.x, motionSet.speedY * direction.y, 0);

            myTransform.localScale = new Vector3(-dir, 1, 1);

            return tmpDistance;
        }

        /// <summary>
        /// Every assignment of true reruns NearestNode, so the target node is recomputed from the
        /// current position.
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
        /// On its own path there are three modes. pingPong bounces: with 4 nodes it goes
        /// 0,1,2,3,2,1,0,1. Otherwise pathDirrection true loops 3→0, and false loops 0→3. On the
        /// general path it steps in _generalPathDirection, bouncing at either end, until the node
        /// just reached is _exitNode.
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
                    // Arrival at the exit node switches to the own path at _resumeNode.
                    // _onGeneralPath is now false, so the line below reads actorPath.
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
        /// First looks for the closest own-path node within 100 units; with equal distances the
        /// lower index wins. If none is that close, it targets the nearest general-path node. It
        /// then finds the closest pair across both paths as the crossing: general node j becomes
        /// _exitNode and own node i becomes _resumeNode. Example: starting at general node 2 with
        /// exit 5, the direction is upward and the ghost walks 3,4,5 before switching to its own
        /// path.
        /// </summary>
        void NearestNode()
        {
            bool distanceCheck = false;
            _distance = 0;
            // Own-path nodes count only if within 100 units; otherwise the general path is used.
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

                // Direction is chosen by index order toward the exit. When exit equals the start
                // node, the next NextPathNode call switches straight to the own path.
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
        /// True means moving toward higher indices. It starts true and changes only in pingPong
        /// mode.
        /// </summary>
        private bool _pingPongDirrecction = true;

        [Serializable]
        public class ActorMotionSet
        {
            /// <summary>
            /// Multipliers applied to the normalized direction's x and y parts, in units per
            /// second.
            /// </summary>
            public float speedX;
            public float speedY;
        }
        
        [Serializable]
        public class ActorPathSet
        {
            /// <summary>
            /// When false, actorPath is never assigned and node following stays off.
            /// </summary>
            public bool usePath;
            /// <summary>
            /// Index into PathManager.stagePaths; also used for the battle and reset positions.
            /// </summary>
            public int pathNumber;
            /// <summary>
            /// Chooses forward or backward looping when pingPong is off.
            /// </summary>
            public bool pathDirrection;
            public bool pingPong;
            /// <summary>
            /// Arrival radius in x–y units at which the next node is targeted.
            /// </summary>
            public float distanceToNode;
        }
        
    }
}
