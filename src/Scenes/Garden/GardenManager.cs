using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UniLinq;
using Jalriren.Core;
using Jalriren.SwfMovieClip;
using Object = UnityEngine.Object;
using Jalriren.VO;
using Jalriren.SceneController;
using Jalriren.Sound;

namespace Scenes.Garden
{
    public class GardenManager : MonoBehaviour
    {
        #region Field
        private const int BUILDING_TILE_INDEX = 999999;
        [SerializeField]
        private GameObject _scrollRectGO;
        [SerializeField]
        private GardenScrollRect _scrollRect;
        [SerializeField]
        private GameObject _contentGO;
        [SerializeField]
        private GameObject _contentSubGO;
        [SerializeField]
        private GameObject _unitPrefab;
        [SerializeField]
        private GameObject _buildingPrefab;
        [SerializeField]
        private GameObject _buildingTilePrefab;
        [SerializeField]
        private GameObject _garden3dPrefab;
        [SerializeField]
        private GameObject _unit3dPrefab;
        [SerializeField]
        private GameObject _building3dPrefab;
        [SerializeField]
        private GameObject _gardenPlaceSpotPrefab;
        [SerializeField]
        private Material _unitMat;
        [SerializeField]
        private Material _buildingMat;
        [SerializeField]
        private HaveBuildingWindow _haveBuildingWindow;
        [SerializeField]
        private GameObject _buildingButtonGroup;
        [SerializeField]
        private Texture2D _ableToSetTileTexture;
        [SerializeField]
        private Texture2D _disableToSetTileTexture;
        [SerializeField]
        private GameObject _randomOtherButtonGO;
        [SerializeField]
        private GameObject _endEditButtonGO;
        [SerializeField]
        private SEContainer _grabSE;
        [SerializeField]
        private SEContainer _releaseSE;
        public float _baseHeight { get; private set; }
        public Camera _menuCamera { get; private set; }
        public bool enableEdit
        {
            set
            {
                _enableEdit = value;
                foreach (var node in _createBuildings)
                {
                    node.enableEdit = value;
                    node.SetGuideActive(value);
                }
                foreach (var node in _createUnits)
                {
                    node.gameObject.SetActive(!value);
                }
            }
        }
        private Texture2D tex;
        private float _zoom;
        private float _zoomTarget;
        private int _haveAp;
        private RectTransform _contentRT;
        private bool _enableEdit;
        private System.Action<UnitVO> _onClickUnit;
        private GameObject _garden3d;
        private bool isAnimation { get; set; }
        private List<GardenUnit> _createUnits = new List<GardenUnit>();
        private List<GardenBuilding> _createBuildings = new List<GardenBuilding>();
        private List<Tile> _createTiles = new List<Tile>();
        private List<GoNode> _goNodes;
        private Dictionary<int, GardenPlaceSpot> _placeSpots = new Dictionary<int, GardenPlaceSpot>();
        private Dictionary<int, Node> _usePlaceSpots = new Dictionary<int, Node>();
        private int _createdSpotsId;
        private GoTweenChain _currentChain;
        #endregion
        #region Init
        public void Initialize(List<UnitVO> unitVOs, List<GardenObjectVO> gardenObjectVOs, System.Action<UnitVO> onClickUnit, System.Action onClick, System.Action onScroll, int haveAp, bool isMyGarden)
        {
            _onClickUnit = onClickUnit;
            _haveAp = haveAp;
            _garden3d = Instantiate(_garden3dPrefab) as GameObject;
            _baseHeight = _garden3d.transform.position.y;
            _scrollRect.SetOnScrollCallback(onClick, onScroll);
            if (isMyGarden)
            {
                InitializeHaveBuildingWindow();
            }
            CreateBuildings(gardenObjectVOs);
            CreateUnits(unitVOs);
            DisableMeshRenderer();
        }

        private void CreateBuildings(List<GardenObjectVO> gardenObjectVOs)
        {
            foreach (var vo in gardenObjectVOs)
            {
                CreateBuilding(vo);
            }
        }

        private GardenBuilding CreateBuilding(GardenObjectVO vo)
        {
            var goBuilding = Instantiate(_buildingPrefab) as GameObject;
            var goBuilding3d = Instantiate(_building3dPrefab) as GameObject;
            goBuilding.transform.SetParent(_contentSubGO.transform, false);
            goBuilding3d.transform.SetParent(_garden3d.transform, false);

            var gardenBuilding = goBuilding.GetComponent<GardenBuilding>();
            var gardenBuilding3d = goBuilding3d.GetComponent<GardenBuilding3d>();

            gardenBuilding.gb3d = gardenBuilding3d;
            gardenBuilding3d.gb2d = gardenBuilding;

            gardenBuilding.Initialize(vo, _menuCamera, _baseHeight);
            gardenBuilding3d.Initialize(vo);
            gardenBuilding.onClickCallBack = OnClickBuilding;
            gardenBuilding.onLongTapCallBack = OnLongTapBuilding;
            gardenBuilding.onDragEndCallBack = OnEndDragBuilding;
            gardenBuilding.onDragCallBack = ((GardenBuilding gb) =>
            {
                OnChangeGardenBuilding(gb.gb3d);
                UpdateBuildingTiles(gb.gardenObjectVO);
            });

            CreatePlaceSpots(gardenBuilding3d);

            _goNodes.Add(new GoNode(gardenBuilding, gardenBuilding3d));
            _createBuildings.Add(gardenBuilding);

            return gardenBuilding;
        }

        private void InitializeHaveBuildingWindow()
        {
            var haveBuildingIconVOs = App.core.items.FindAll(((itemVO) =>
            {
                return itemVO.master.kind == (int)ItemMasterVO.ITEM_KIND.GARDEN_OBJECT;
            }));
            _haveBuildingWindow.Initialize(haveBuildingIconVOs, OnClickHaveBuildingIcon);
        }

        private void CreateUnits(List<UnitVO> unitVOs)
        {
            var index = UnityEngine.Random.Range(0, unitVOs.Count);
            int count = 0;

            foreach (var vo in unitVOs)
            {
                int haveAp = (index != count) ? 0 : _haveAp;

                var goUnit = Instantiate(_unitPrefab) as GameObject;
                goUnit.transform.SetParent(_contentSubGO.transform, false);
                var goMovieClip = (GameObject)SceneLoader.Instance.assetBundleNameToAssetMap[vo.chip_path];
                var goUnit3d = Instantiate(_unit3dPrefab) as GameObject;
                goUnit3d.transform.SetParent(_garden3d.transform, false);

                var gardenUnit = goUnit.GetComponent<GardenUnit>();
                var gardenUnit3d = goUnit3d.GetComponent<GardenUnit3d>();

                gardenUnit.Initialize(gardenUnit3d, vo, OnClickUnit, goMovieClip.GetComponent<MovieClipAsset>(), _menuCamera, _baseHeight, haveAp);

                var pos = Vector3.zero;
                if (haveAp == 0)
                {
                    pos = new Vector3(UnityEngine.Random.Range(-10.0f, 10.0f), 0.0f, UnityEngine.Random.Range(-10.0f, 10.0f));
                }
                gardenUnit3d.Initialize(this, gardenUnit, vo, pos, Quaternion.identity, haveAp);
                goUnit.GetComponentInChildren<RawImage>().material = _unitMat;

                _goNodes.Add(new GoNode(gardenUnit, gardenUnit3d));
                _createUnits.Add(gardenUnit);

                count++;
            }
        }

        private void DisableMeshRenderer()
        {
            _garden3d.GetComponentInChildren<Light>().gameObject.SetActive(false);

            _garden3d.GetComponentsInChildren<MeshRenderer>().ForEach((MeshRenderer node) =>
            {
                node.enabled = false;
            });
        }

        public void OnQuitCompleteLocal()
        {
            DisposeTween();

            foreach (var gardenBuilding in _createBuildings)
            {
                gardenBuilding.DisposeShakeTween();
            }

            Destroy(_garden3d);

            foreach (var node in _goNodes)
            {
                Destroy(node._go2dGo);
                Destroy(node._go3dGo);
            }

            _createBuildings.Clear();
            _createUnits.Clear();
            _goNodes.Clear();
        }
        #endregion
        #region MonoBehaviour
        private void Awake()
        {
            _goNodes = new List<GoNode>();
            _contentRT = _contentGO.GetComponent<RectTransform>();
        }

        private void Start()
        {
            _menuCamera = Camera.allCameras.FirstOrDefault(c => c.name == "MenuCamera");
            _zoom = 1.0f;
            _zoomTarget = 1.0f;
        }

        private void Update()
        {
            UpdateBackground();
            UpdateObjects();
        }
        #endregion
        #region BackGroud
        private void UpdateBackground()
        {
            _zoom = Mathf.Lerp(_zoom, _zoomTarget, Time.deltaTime * 5.0f);
            FixContentPos();
            _contentGO.transform.localScale = new Vector3(_zoom, _zoom, 1.0f);
        }

        private void FixContentPos()
        {
            float xPos = _contentRT.anchoredPosition.x;
            float xMaximum = Mathf.Abs(_contentRT.sizeDelta.x * _zoom - 1136) * 0.5f;
            if (xMaximum < xPos)
            {
                xPos = xMaximum;
            }
            else if (xPos < -1 * xMaximum)
            {
                xPos = -1 * xMaximum;
            }

            float yPos = _contentRT.anchoredPosition.y;
            float yMaximum = Mathf.Abs(_contentRT.sizeDelta.y * _zoom - 640) * 0.5f;
            if (yMaximum < yPos)
            {
                yPos = yMaximum;
            }
            else if (yPos < -1 * yMaximum)
            {
                yPos = -1 * yMaximum;
            }

            _contentRT.anchoredPosition = new Vector2(xPos, yPos);
        }
        #endregion
        #region Object

        private void UpdateObjects()
        {
            if (_goNodes.Count > 0)
            {
                foreach (var node in _goNodes)
                {
                    node._go3d.Execute();
                    node._go2d.Execute();
                }

                var list = _goNodes.OrderByDescending(node => node._go3d.transform.position.z)
                                   .OrderByDescending(node => node._go3d is GardenBuilding3d && (node._go3d as GardenBuilding3d).gardenObjectVO.type == GardenObjectVO.TYPE.CARPET)
                                   .OrderBy(node => node._go3d is GardenBuilding3d && (node._go3d as GardenBuilding3d).gardenObjectVO.type == GardenObjectVO.TYPE.ITEM)
                                   .ToList();
                int index = 1;
                foreach (var node in list)
                {
                    node._go2d.transform.SetSiblingIndex(index);
                    index++;
                }
            }
        }
        #endregion
        #region ZoomValue
        public void SetZoomValue(float value)
        {
            _zoomTarget = Mathf.Clamp(value, 1.0f, 2.0f);
        }

        public void AddZoomValue(float value)
        {
            SetZoomValue(_zoom + value);
        }
        #endregion
        #region BuildingEdit
        public void OnClickHaveBuildingIcon(HaveBuildingIconVO haveBuildingIconVO, PointerEventData poinerEvent)
        {
            if (isAnimation) return;
            SetAllBuildingUnSelected();
            var vo = haveBuildingIconVO.itemVO;

            if (haveBuildingIconVO.setNum == haveBuildingIconVO.totalHaveNum)
            {
                OnClickAllBuildingIcon(vo);
                return;
            }
            var gardenObjectVO = new GardenObjectVO(vo.master);
            if (App.core.gardenObjectVOs.Count > 0)
                gardenObjectVO.index = App.core.gardenObjectVOs.Last().index + 1;
            App.core.gardenObjectVOs.Add(gardenObjectVO);

            _haveBuildingWindow.UpdateScrollView(-1);

            var gardenBuilding = CreateBuilding(gardenObjectVO);
            gardenBuilding.enableEdit = true;
            gardenBuilding.isSelected = true;
            gardenBuilding.Update3DPos(poinerEvent.position);

            StartSettingMove(gardenBuilding.gb3d, true, true);
            UpdateBuildingTiles(gardenObjectVO);
            gardenBuilding.SetGuideActive(true);
            _buildingButtonGroup.SetActive(false);
        }

        private void OnClickAllBuildingIcon(ItemVO itemVO)
        {
            var window = YesNoWindow.Build("注意", "同じ置物を全てしまいます\nよろしいですか？", () => { SelectAllBuildingClose(itemVO.item_code); }, null, "はい", "いいえ");
            WindowManager.OpenWithModal(window);
        }

        private void SelectAllBuildingClose(int itemCode)
        {
            var buildingList = _createBuildings.Where((building) => { return building.gardenObjectVO.item_code == itemCode; }).ToList();
            foreach (var building in buildingList)
            {
                OnClickPutOffButton(building);
            }
        }

        public void OnClickBuilding(GardenBuilding gardenBuilding)
        {
            if (!_enableEdit) return;
            if (isAnimation) return;
            SetAllBuildingUnSelected(gardenBuilding);
            if (gardenBuilding.isSelected)
            {
                ShowBuildingMenu(gardenBuilding);
            }
        }

        private void ShowBuildingMenu(GardenBuilding gardenBuilding)
        {
            _buildingButtonGroup.SetActive(true);
            (_buildingButtonGroup.transform as RectTransform).anchoredPosition = ((gardenBuilding.transform) as RectTransform).anchoredPosition;

            var inverseButton = _buildingButtonGroup.FindDeep("Reverse").GetComponent<Button>();
            inverseButton.onClick.RemoveAllListeners();
            inverseButton.onClick.AddListener(() =>
            {
                OnClickInverseButton(gardenBuilding);
            });

            var putAwayButton = _buildingButtonGroup.FindDeep("PutAway").GetComponent<Button>();
            putAwayButton.onClick.RemoveAllListeners();
            putAwayButton.onClick.AddListener(() =>
            {
                OnClickPutOffButton(gardenBuilding);
            });
        }

        public void OnLongTapBuilding(GardenBuilding gardenBuilding)
        {
            if (!_enableEdit) return;
            if (isAnimation) return;
            _randomOtherButtonGO.SetActive(false);
            _endEditButtonGO.SetActive(false);
            _haveBuildingWindow.gameObject.SetActive(false);
            _grabSE.PlaySE();
            _buildingButtonGroup.SetActive(false);
            SetAllBuildingUnSelected();
            CreateBuildingTiles(gardenBuilding);
        }

        private void OnEndDragBuilding()
        {
            _randomOtherButtonGO.SetActive(true);
            _endEditButtonGO.SetActive(true);
            _haveBuildingWindow.gameObject.SetActive(true);
            _releaseSE.PlaySE();
            ClearBuildingTile();
        }

        public void CreateBuildingTiles(GardenBuilding gardenBuilding)
        {
            ClearBuildingTile();
            var posList = gardenBuilding.GetTile2DPosList();
            foreach (Vector2 pos in posList)
            {
                var buildingTileGO = Instantiate(_buildingTilePrefab) as GameObject;
                buildingTileGO.name = "BuildingTile";
                var buildingTile = buildingTileGO.GetComponent<Tile>();
                buildingTile.Initialize(gardenBuilding.gardenObjectVO);
                _createTiles.Add(buildingTile);
                buildingTileGO.transform.SetParent(_contentSubGO.transform, false);
                (buildingTileGO.transform as RectTransform).anchoredPosition = pos;
                buildingTileGO.transform.SetSiblingIndex(BUILDING_TILE_INDEX);
                if (gardenBuilding.ableToSet)
                {
                    buildingTileGO.GetComponent<RawImage>().texture = _ableToSetTileTexture;
                }
                else
                {
                    buildingTileGO.GetComponent<RawImage>().texture = _disableToSetTileTexture;
                }

            }
        }

        public void UpdateBuildingTiles(GardenObjectVO gardenObjectVO)
        {
            var gardenBuilding = _createBuildings.FirstOrDefault(gb => gb.gardenObjectVO == gardenObjectVO);
            var tiles = _createTiles.Where(tile => tile.gardenObjectVO == gardenBuilding.gardenObjectVO).ToList();
            var posList = gardenBuilding.GetTile2DPosList();

            for (int i = 0; i < tiles.Count; i++)
            {
                var pos = posList[i];
                (tiles[i].transform as RectTransform).anchoredPosition = pos;
                if (gardenBuilding.ableToSet)
                {
                    tiles[i].GetComponent<RawImage>().texture = _ableToSetTileTexture;
                }
                else
                {
                    tiles[i].GetComponent<RawImage>().texture = _disableToSetTileTexture;
                }
            }
        }

        public void ClearBuildingTile()
        {
            foreach (Transform child in _contentSubGO.transform)
            {
                if (child.gameObject.name == "BuildingTile")
                {
                    Destroy(child.gameObject);
                }
            }
            _createTiles.Clear();
        }

        // 置物の設置が可能で次第正しい位置までアニメーションさせる
        public void StartSettingMove(GardenBuilding3d gb3d, bool isFirst = true, bool selectAfterAnim = true)
        {
            DisposeTween();

            var toPos1 = Vector3.zero;
            var toPos2 = Vector3.zero;

            var basePos = gb3d.RoundPos();
            if (isFirst)
            {
                toPos1 = basePos + new Vector3(0.0f, 2.0f, 0.0f);
                toPos2 = basePos;
            }
            else
            {
                var result = GetAbleToSetPos(gb3d.gardenObjectVO,
                                             basePos,
                                             (finalPos) =>
                                             {
                                                 toPos1 = new Vector3((finalPos.x + basePos.x) * 0.5f, 2.0f, (finalPos.z + basePos.z) * 0.5f);
                                                 toPos2 = new Vector3(finalPos.x, 0.5f, finalPos.z);
                                             },
                                             () =>
                                             {
                                                 isAnimation = false;
                                                 if (selectAfterAnim)
                                                 {
                                                     OnClickBuilding(gb3d.gb2d);
                                                 }
                                                 OnClickPutOffButton(gb3d.gb2d);
                                                 var window = ConfirmWindow.Build("確認", "置物の設置に失敗しました。", null, "閉じる");
                                                 WindowManager.OpenWithModal(window);
                                             });

                // 範囲内が0で変えず
                if (!result)
                {
                    return;
                }
            }

            isAnimation = true;

            _currentChain = new GoTweenChain();
            _currentChain.append(gb3d.transform.localPositionTo(0.1f, toPos1, false));
            _currentChain.append(gb3d.transform.localPositionTo(0.1f, toPos2, false));
            _currentChain.setOnCompleteHandler((t) =>
            {
                DisposeTween();
                if (isFirst && !gb3d.AbleToSet())
                {
                    StartSettingMove(gb3d, false);
                }
                else
                {
                    var goPos = gb3d.transform.localPositionTo(0.025f, new Vector3(toPos2.x, 0.0f, toPos2.z), false);
                    goPos.play();
                    goPos.setOnCompleteHandler((t2) =>
                        {
                            isAnimation = false;
                            if (selectAfterAnim)
                            {
                                OnClickBuilding(gb3d.gb2d);
                            }
                            t2.destroy();
                        });
                }
            });
            _currentChain.play();
        }

        private void DisposeTween()
        {
            if (_currentChain != null)
            {
                _currentChain.destroy();
                _currentChain = null;
            }
        }

        private const int GET_ABLE_TO_SET_POS_LIMIT_COUNT = 100;
        private bool GetAbleToSetPos(GardenObjectVO vo, Vector3 basePos, System.Action<Vector3> callback, System.Action limitCallback)
        {
            var alreadyUsePoses = CurrentUsePoses(vo.type, vo);

            int i = 1;
            while (true)
            {
                for (int j = -i + 1; j <= i - 1; j++)
                {
                    for (int k = -i + 1; k <= i - 1; k++)
                    {
                        if (Mathf.Abs(j) != i - 1 && Mathf.Abs(k) != i - 1)
                        {
                            continue;
                        }
                        if (AbleToSet(vo, alreadyUsePoses, basePos + new Vector3(j, 0, k)))
                        {
                            callback(basePos + new Vector3(j, 0, k));
                            return true;
                        }
                    }
                }
                i++;
                if (i >= GET_ABLE_TO_SET_POS_LIMIT_COUNT)
                {
                    limitCallback();
                    return false;
                }
            }

        }

        // 配置する場所に他のオブジェクトが無いか判定する
        private bool AbleToSet(GardenObjectVO vo, List<Vector3> alreadyUsePoses, Vector3 targetPos)
        {
            var collision = vo.collision;
            int sizeX = Mathf.RoundToInt(collision.x);
            int sizeZ = Mathf.RoundToInt(collision.y);
            for (int i = 0; i < sizeX; i++)
            {
                for (int j = 0; j < sizeZ; j++)
                {
                    float xOffset = 0.0f;
                    float zOffset = 0.0f;

                    if (sizeX % 2 == 0)
                    {
                        xOffset = -((sizeX - 1) / 2) - 0.5f + i;
                    }
                    else
                    {
                        xOffset = -(sizeX / 2) + i;
                    }
                    if (sizeZ % 2 == 0)
                    {
                        zOffset = -((sizeZ - 1) / 2) - 0.5f + j;
                    }
                    else
                    {
                        zOffset = -(sizeZ / 2) + j;
                    }

                    var pos = new Vector3(targetPos.x + xOffset, targetPos.y, targetPos.z + zOffset);

                    if (alreadyUsePoses.Exists((Vector3 a) =>
                    {
                        return a.x == pos.x && a.z == pos.z;
                    }))
                    {
                        return false;
                    }

                    // 設置エリア内か
                    if (!AbleToSetArea(pos))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        internal static bool AbleToSetArea(Vector3 pos)
        {
            // 直進領域
            if (-17.0f <= pos.x && pos.x <= 16.0f && -1.0f <= pos.z && pos.z <= 12.5)
            {
                return true;
            }
            // 右側面領域
            if (16.0f <= pos.x && pos.x <= 24.5 && -5.5 <= pos.z && pos.z <= 4.5)
            {
                return true;
            }
            // 左側面領域
            if (-17.0f <= pos.x && pos.x <= 16.0f && -12.0f <= pos.z && pos.z <= -5.0)
            {
                return true;
            }
            // 斜め領域
            if (-30.0f <= pos.x && pos.x <= 0.0f && -29.0f <= pos.z && pos.z <= 5.0)
            {
                float temp = pos.x + pos.z;
                if (-32.0f <= temp && temp <= -29.0f)
                {
                    return true;
                }
            }

            return false;
        }

        private List<Vector3> CurrentUsePoses(GardenObjectVO.TYPE type, GardenObjectVO vo)
        {
            var resultPoses = new List<Vector3>();
            var gb3ds = _createBuildings.Where(gb => gb.gardenObjectVO.type == type);
            if (gb3ds == null)
            {
                return resultPoses;
            }
            var layoutedVOs = gb3ds.Select(a => a.gb3d).ToList();
            foreach (var layoutedVO in layoutedVOs)
            {
                var collision = layoutedVO.gardenObjectVO.collision;
                int sizeX = Mathf.RoundToInt(collision.x);
                int sizeZ = Mathf.RoundToInt(layoutedVO.gardenObjectVO.collision.y);
                for (int i = 0; i < sizeX; i++)
                {
                    for (int j = 0; j < sizeZ; j++)
                    {
                        float xOffset = 0.0f;
                        float zOffset = 0.0f;

                        if (sizeX % 2 == 0)
                        {
                            xOffset = -((sizeX - 1) / 2) - 0.5f + i;
                        }
                        else
                        {
                            xOffset = -(sizeX / 2) + i;
                        }
                        if (sizeZ % 2 == 0)
                        {
                            zOffset = -((sizeZ - 1) / 2) - 0.5f + j;
                        }
                        else
                        {
                            zOffset = -(sizeZ / 2) + j;
                        }


                        resultPoses.Add(new Vector3(layoutedVO.transform.localPosition.x + xOffset, Mathf.FloorToInt(layoutedVO.transform.localPosition.y), layoutedVO.transform.localPosition.z + zOffset));
                    }
                }
            }

            return resultPoses;
        }

        private void OnClickInverseButton(GardenBuilding gardenBuilding)
        {
            if (isAnimation) return;
            _buildingButtonGroup.SetActive(false);
            gardenBuilding.gardenObjectVO.inversed = !gardenBuilding.gardenObjectVO.inversed;
            gardenBuilding.UpdateReverse();
            OnChangeGardenBuilding(gardenBuilding.gb3d);
            StartSettingMove(gardenBuilding.gb3d, true, true);
        }

        private void OnClickPutOffButton(GardenBuilding gardenBuilding)
        {
            if (isAnimation) return;

            var gardenObjectVO = App.core.gardenObjectVOs.FirstOrDefault(vo => vo.index == gardenBuilding.gardenObjectVO.index);
            if (gardenObjectVO != null)
            {
                App.core.gardenObjectVOs.Remove(gardenObjectVO);
                _haveBuildingWindow.UpdateScrollView(-1);
            }

            gardenBuilding.DisposeShakeTween();
            var goNode = _goNodes.FirstOrDefault(node => node._go2d is GardenBuilding && (node._go2d as GardenBuilding).gardenObjectVO.index == gardenBuilding.gardenObjectVO.index);
            if (goNode != null)
            {
                Destroy(goNode._go2dGo);
                Destroy(goNode._go3dGo);

                _goNodes.Remove(goNode);
            }
            OnChangeGardenBuilding(gardenBuilding.gb3d);
            _createBuildings.Remove(gardenBuilding);
            _buildingButtonGroup.SetActive(false);

            DestroyPlaceSpot(gardenBuilding.gardenObjectVO);
        }

        public void OnChangeGardenBuilding(GardenBuilding3d gb3d)
        {
            var ints = _usePlaceSpots.Where(node => node.Value._gb3d.gardenObjectVO.index == gb3d.gardenObjectVO.index).Select(node => node.Value._index).ToList();
            foreach (var gu in _createUnits)
            {
                gu.OnChangeGardenBuilding(ints);
            }
        }

        public void UpdateGardenBuildingPos()
        {
            for (var i = 0; i < App.core.gardenObjectVOs.Count; i++)
            {
                var goNode = _goNodes.FirstOrDefault(a => a._go2d is GardenBuilding && (a._go2d as GardenBuilding).gardenObjectVO.index == App.core.gardenObjectVOs[i].index);
                if (goNode == null)
                {
                    continue;
                }
                var trans = goNode._go3dGo.transform;
                App.core.gardenObjectVOs[i].pos_3d = new Vector3(trans.localPosition.x, trans.localPosition.y, trans.localPosition.z);

            }
        }
        #endregion

        #region ClickEvent
        private void OnClickUnit(UnitVO unitVO, int haveAp)
        {
            if (_onClickUnit != null)
                _onClickUnit(unitVO);
        }
        #endregion

        #region 3D

        public GardenUnit3d GetNearCharChip3d(GardenUnit3d src, float distance)
        {
            GardenUnit3d result = null;
            float limit = float.MaxValue;

            if (_goNodes.Where(node => node._go2d is GardenUnit).Count() == 0)
            {
                return null;
            }

            var chips = _goNodes.Where(node => node._go2d is GardenUnit).ToList();

            foreach (var node in chips)
            {
                if ((node._go3d as GardenUnit3d) == src) continue;

                var dist = Vector3.SqrMagnitude(node._go3d.transform.position - src.transform.position);

                if (dist > distance * distance) continue;

                if (dist < limit)
                {
                    limit = dist;
                    result = node._go3d as GardenUnit3d;
                }
            }
            return result;
        }
        #endregion

        #region PlaceSpot

        public void CreatePlaceSpots(GardenBuilding3d gardenBuilding3d)
        {
            switch (gardenBuilding3d.gardenObjectVO.action)
            {
                case GardenObjectVO.ACTION.SIT:
                    {
                        CreatePlaceSpot(gardenBuilding3d, Vector3.zero);
                        break;
                    }
                case GardenObjectVO.ACTION.SIT_OPPOSITE:
                case GardenObjectVO.ACTION.ATTACK:
                    {
                        float parentInverseX = 1f / gardenBuilding3d.transform.localScale.x;
                        float parentInverseZ = 1f / gardenBuilding3d.transform.localScale.z;
                        int sizeX = Mathf.RoundToInt(gardenBuilding3d.gardenObjectVO.collision.x);
                        int sizeZ = Mathf.RoundToInt(gardenBuilding3d.gardenObjectVO.collision.y);

                        for (int i = 0; i < sizeX; i++)
                        {
                            CreatePlaceSpot(gardenBuilding3d, new Vector3(((-sizeX * 0.5f + 0.5f) + i) * parentInverseX, 0.0f, (sizeZ + 2.0f) * 0.5f  * parentInverseZ), GardenUnit3d.Direction.LEFT_DOWN);
                            CreatePlaceSpot(gardenBuilding3d, new Vector3(((-sizeX * 0.5f + 0.5f) + i) * parentInverseX, 0.0f, -(sizeZ + 2.0f) * 0.5f * parentInverseZ), GardenUnit3d.Direction.RIGHT_UP);
                        }

                        for (int i = 0; i < sizeZ; i++)
                        {
                            CreatePlaceSpot(gardenBuilding3d, new Vector3((sizeX + 2.0f) * 0.5f * parentInverseX, 0.0f, ((-sizeZ * 0.5f + 0.5f) + i) * parentInverseZ), GardenUnit3d.Direction.LEFT_UP);
                            CreatePlaceSpot(gardenBuilding3d, new Vector3(-(sizeX + 2.0f) * 0.5f * parentInverseX, 0.0f, ((-sizeZ * 0.5f + 0.5f) + i) * parentInverseZ), GardenUnit3d.Direction.RIGHT_DOWN);
                        }
                        break;
                    }
            }
            
        }

        public Transform CreatePlaceSpot(GardenBuilding3d gardenBuilding3d, Vector3 localPos, GardenUnit3d.Direction direction = GardenUnit3d.Direction.NONE)
        {
            var trans = Instantiate(_gardenPlaceSpotPrefab).transform;
            trans.SetParent(gardenBuilding3d.transform, false);
            trans.localPosition = localPos;
            var placeSpot = trans.GetComponent<GardenPlaceSpot>();
            placeSpot.direction = direction;
            _placeSpots.Add(_createdSpotsId, placeSpot);

            var node = new Node(_createdSpotsId, gardenBuilding3d);
            _usePlaceSpots.Add(_createdSpotsId, node);
            _createdSpotsId++;

            return trans;
        }

        public int ReservePlaceSpot(int prevId, out Vector3 pos, out Quaternion rot, out GardenBuilding3d gardenBuilding3d, out GardenUnit3d.Direction direction)
        {
            if (_usePlaceSpots == null || _usePlaceSpots.Count == 0)
            {
                pos = Vector3.zero;
                rot = Quaternion.identity;
                direction = GardenUnit3d.Direction.NONE;
                gardenBuilding3d = null;
                return -1;
            }

            var nodes = _usePlaceSpots.Where(node => node.Value._used == false && node.Value._index != prevId).ToArray();

            if (nodes.Length == 0)
            {
                pos = Vector3.zero;
                rot = Quaternion.identity;
                direction = GardenUnit3d.Direction.NONE;
                gardenBuilding3d = null;
                return -1;
            }
            else
            {
                Debug.Log("Reserved");
                var index = UnityEngine.Random.Range(0, nodes.Length);
                int id = nodes[index].Value._index;
                pos = _placeSpots[id].transform.position;
                rot = _placeSpots[id].transform.rotation;
                direction = _placeSpots[id].direction;
                gardenBuilding3d = _usePlaceSpots.FirstOrDefault(node => node.Value._index == id).Value._gb3d;

                nodes[index].Value._used = true;
                return id;
            }
        }

        public void ReleasePlaceSpot(int id)
        {
            if (id == -1 || !_usePlaceSpots.Keys.Contains(id)) return;
            _usePlaceSpots[id]._used = false;
        }

        public void DestroyPlaceSpot(GardenObjectVO gardenObjectVO)
        {
            if (_usePlaceSpots.Where(node => node.Value._gb3d.gardenObjectVO.index == gardenObjectVO.index).Count() == 0)
            {
                return;
            }
            var ids = _usePlaceSpots.Where(node => node.Value._gb3d.gardenObjectVO.index == gardenObjectVO.index).Select(node => node.Value._index).ToList();
            foreach (var id in ids)
            {
                Destroy(_placeSpots[id].gameObject);
                _placeSpots.Remove(id);
                _usePlaceSpots.Remove(id);
            }
        }
        #endregion

        public void SetAllBuildingUnSelected(GardenBuilding exceptGardenBuilding = null)
        {
            var gardenBuildings = _goNodes.Where(node => node._go2d is GardenBuilding).ToList();
            _buildingButtonGroup.SetActive(false);
            foreach (var goNode in gardenBuildings)
            {
                var gardenBuilding = goNode._go2d as GardenBuilding;
                if (exceptGardenBuilding != null && gardenBuilding.gardenObjectVO.index == exceptGardenBuilding.gardenObjectVO.index) continue;
                gardenBuilding.isSelected = false;
            }
        }

        private class GoNode
        {
            public GoNode(GardenObject go2d, GardenObject3d go3d)
            {
                _go2d = go2d;
                _go3d = go3d;
                _go2dGo = _go2d.gameObject;
                _go3dGo = _go3d.gameObject;
                _collider = _go3dGo.GetComponent<SphereCollider>();
            }
            public GameObject _go2dGo;
            public GameObject _go3dGo;
            public GardenObject _go2d;
            public GardenObject3d _go3d;
            public SphereCollider _collider;
        }

        private class Node
        {
            public Node(int index, GardenBuilding3d gardenBuilding3d)
            {
                _index = index;
                _gb3d = gardenBuilding3d;
            }

            public int _index;
            public bool _used;
            public GardenBuilding3d _gb3d;

        }

        private Vector2 GetLocalPosFromScreenCenterPos()
        {
            return -1f * _contentRT.anchoredPosition;
        }


        public void CloseHaveBuildingWindow()
        {
            _haveBuildingWindow.CloseTween();
        }

    }
}
