/*
 * Rocket special block that points in one of six directions and, when run, clears a line of tiles
 * through its slot. Leaving the pool, it picks a random starting direction, waits one frame and
 * plays a creation effect. Once that effect ends, the rocket shows its icon, snaps to its
 * direction's angle and from then on turns one step clockwise at each turn end. Attack shakes the
 * board and, after a short delay, walks outward from the slot both ways along the chosen axis,
 * queuing each tile with SpecialBlockController at increasing delays. One EffectorByTimer serves
 * both the creation and action effects and goes back to EffectFactory with the rocket.
 */
using DG.Tweening;
using UnityEngine;
using System;
using UniRx;

public class BlockRocket : SpecialBlock
{
    private BLOCK_ROCKET_DIRECTION _direction;
    private EffectorByTimer _effect;
    private int _currentDirection;
    public ShakeType shakeType;
    private bool _isCreated;
    private float targetRotationZ;
    private bool _isFirstTurnChange = true;

    public override void ShowFromPool()
    {
        base.ShowFromPool();
        HideIcon();
        GetRandomDirection();
        shakeType = ShakeType.ROCKET;

        Observable.TimerFrame(1).Subscribe(__ => PlayCreateEffect()).AddTo(this);
    }

    public void NextDirectionOnTurnEnd()
    {
        if (_isCreated == true)
        {
                _currentDirection++;
                // Directions cycle from 1 to 6 and wrap back to 1; nothing happens until the
                // creation effect has finished.
                if (_currentDirection > 6)
                {
                    _currentDirection = 1;
                }

                SetDirectionState();
            RotateClockWise(0.3f);
        }
    }

    public void SetDirection(string code)
    {
        // The second character of the code must be a digit; for example, '4' gives direction 4,
        // which points left at -118.6 degrees, and any digit outside 1 to 6 leaves both direction
        // and angle unchanged.
        _currentDirection = int.Parse(code[1].ToString());
        SetDirectionState();
    }

    private void SetDirectionState()
    {
        // Axes interleave: 1 and 4 point left, 2 and 5 point to the top, and 3 and 6 point right.
        // Read as 58.6, 0, -58.6, -118.6, -180 and -238.6 degrees, each step from 1 to 6 turns
        // clockwise by about 60 degrees.
        switch (_currentDirection)
        {
            case 1:
                _direction = BLOCK_ROCKET_DIRECTION.L;
                targetRotationZ = -301.4f;
                break;
            case 5:
                targetRotationZ = -180f;
                _direction = BLOCK_ROCKET_DIRECTION.TOP;
                break;
            case 3:
                _direction = BLOCK_ROCKET_DIRECTION.R;
                targetRotationZ = -58.6f;
                break;
            case 2:
                _direction = BLOCK_ROCKET_DIRECTION.TOP;
                targetRotationZ = 0f;
                break;
            case 4:
                _direction = BLOCK_ROCKET_DIRECTION.L;
                targetRotationZ = -118.6f;
                break;
            case 6:
                _direction = BLOCK_ROCKET_DIRECTION.R;
                targetRotationZ = -238.6f;
                break;
            default:
                break;
        }
    }

    private void RotateClockWise(float duration)
    {
        var q = transform.localRotation;
        Vector3 v = q.eulerAngles;
        v.z = targetRotationZ;
        // The z angle is set to the absolute target for the direction, not advanced by a relative
        // step.
        transform.DOLocalRotate(v, 0.3f);
        DebugX.Log("로켓각도1" + transform.rotation);
        DebugX.Log("로켓 로컬 각도" + transform.localRotation);
        DebugX.Log("로켓 오일러 각도" + transform.localRotation.eulerAngles);

    }

    private void GetRandomDirection()
    {
        // Integer Random.Range excludes its upper bound, so a fresh rocket starts only in
        // direction 1, 2 or 3.
        _currentDirection = UnityEngine.Random.Range(1, 4);
        SetDirectionState();
    }

    override public void PlayCreateEffect()
    {
        _isFirstTurnChange = true;
        string triggerName = "BlockRocketCreation";
        // Side directions append the enum name, for example BlockRocketCreationL, while TOP uses
        // the base trigger name unchanged.
        if (_direction == BLOCK_ROCKET_DIRECTION.L || _direction == BLOCK_ROCKET_DIRECTION.R)
        {
            triggerName += _direction.ToString();
        }
        var animator = EffectFactory.Instance.GetSpecialBlockCreateEffect(code);
        animator.transform.SetParent(this.transform);
        animator.transform.localPosition = Vector2.zero;
        var effect = animator.GetComponent<EffectorByTimer>();

        _effect = effect;
        // With UseCreateEffect off, completion runs immediately within this call, so the icon
        // appears and CREATE_EFFECT_COMPLETE is dispatched with no animation or sound.
        if (UseCreateEffect == true)
        {
            effect.Play(triggerName, () =>
            {
                OnCreationEffectComplete();
            });
            AudioManager.PlayEffect(SoundCommon.ROCKET_CREATION);
        }
        else
        {
            OnCreationEffectComplete();
        }
    }

    private void OnCreationEffectComplete()
    {
        // The effect is parked under the rocket and deactivated so that CreateActionEffect can
        // reuse it later.
        _effect.transform.SetParent(this.transform);
        _effect.transform.localPosition = Vector2.zero;
        _effect.Stop();
        _effect.gameObject.SetActive(false);
        ShowIcon();
        // Snaps instantly to the direction's angle, using the same values that SetDirectionState
        // stores.
        DefaultRotate();

        DispatchEvent(SpecialBlock.CREATE_EFFECT_COMPLETE);
        // Only from here on does NextDirectionOnTurnEnd rotate the rocket.
        _isCreated = true;
    }

    private void DefaultRotate()
    {
        var r = transform.localRotation.eulerAngles;
        // Handles directions 1 to 6; any other direction keeps its current
        // angle.
        switch (_currentDirection)
        {
            case 1:
                r.z = -301.4f;
                break;
            case 2:
                r.z = 0f;
                break;
            case 3:
                r.z = -58.6f;
                break;
            case 4:
                r.z = -118.6f;
                break;
            case 5:
                r.z = -180f;
                break;
            case 6:
                r.z = -238.6f;
                break;
        }
        transform.localEulerAngles = r;
    }

    override public void Run()
    {
        base.Run();
        Attack();
    }

    public override void OnDamageBy(string code)
    {
        // Only a hit carrying the UFOX2 code affects a rocket, and any other code is ignored; base
        // runs first because it returns early once the slot is disconnected.
        if (code.Equals(GameDefine.UFOX2))
        {
            base.OnDamageBy(code);
            _connectedSlot.disconnectBlock();
            BlockFactory.Instance.ReturnBlock(this);
        }
    }

    protected override void Attack()
    {
        ChangeState(BLOCK_STATE.ON_ATTACK);
        CreateActionEffect();
        RemoveUfoReadyEffect();
        // The tile sweep starts 0.272s after the action effect begins and is skipped if the rocket
        // has lost its slot in the meantime.
        Observable.Timer(TimeSpan.FromSeconds(0.272f)).Subscribe(__ =>
        {
            if (_connectedSlot == null)
                return;
            if (_direction == BLOCK_ROCKET_DIRECTION.L)
            {
                ShakeBoard(ShakeType.ROCKET_LR);
                RunTo11by5();
            }
            else if (_direction == BLOCK_ROCKET_DIRECTION.R)
            {
                ShakeBoard(ShakeType.ROCKET_LR);
                RunTo2by7();
            }
            else
            {
                ShakeBoard(ShakeType.ROCKET_TOP);
                RunTo12by6();
            }
        });
    }

    private void ShakeBoard(ShakeType type)
    {
        BlockBoard.Instance.boardShaker.Shake(type);
    }

    public void CreateActionEffect()
    {
        string triggerName = "BlockRocketAction";
        if (_direction == BLOCK_ROCKET_DIRECTION.L || _direction == BLOCK_ROCKET_DIRECTION.R)
        {
            triggerName += _direction.ToString();
        }

        _effect.gameObject.SetActive(true);
        // The effect moves under the slot with zero local rotation, so it plays in the slot's
        // frame rather than in the rocket's turned one.
        _effect.transform.SetParent(this._connectedSlot.transform);
        _effect.transform.localRotation = Quaternion.Euler(0, 0, 0);

        //      이펙트를 한 프레임 뒤에 보여주는 이유는, 로켓 생성 이펙트 때문에 생긴 틀어짐을 방지하기 위함임.
        Observable.TimerFrame(1).Subscribe(_ =>
        {
             _effect.Play(triggerName, () => 
             {
                // When the action effect ends, the rocket hides its icon and reports completion to
                // its listeners.
                HideIcon();
             	DispatchOnComplete();
             });
        });
        AudioManager.PlayEffect(SoundCommon.ROCKET_RUN);
    }

    /// <summary>
    /// Columns are offset. Moving left, the row drops by one when leaving an odd column; moving
    /// right, it rises by one when leaving an even column. From column 3, row 4, the left arm
    /// visits (2,3), (1,3) and (0,2), and the right arm visits (4,4), (5,5) and (6,5); each arm
    /// stops at the first position off the board.
    /// </summary>
    private void RunTo2by7()
    {
        MapDataManager mapDataManager = Singleton<MapDataManager>.Instance;
        int currentCol = _connectedSlot.col;
        int currentRow = _connectedSlot.row;
        float delay = 0;

        if (currentCol % 2 == 1)
        {
            currentRow--;
        }

        currentCol--;
        // Both arms start at delay 0 and add ROCKET_INTERVAL per tile, so the sweep spreads
        // outward in both directions at the same time.
        while (MapDataManager.IsInBoard(currentCol, currentRow))
        {
            // slot is declared inside the loop, so each timer closure captures its own tile.
            TileSlot slot = mapDataManager.getTileSlot(currentCol, currentRow);
            Observable.Timer(TimeSpan.FromSeconds(delay)).Subscribe(__ =>
            {
                SpecialBlockController.Instance.AddTile(slot);
            }).AddTo(this);

            if (currentCol % 2 == 1)
            {
                currentRow--;
            }

            currentCol--;
            delay += GameDefine.ROCKET_INTERVAL;
        }

        currentCol = _connectedSlot.col;
        currentRow = _connectedSlot.row;
        if (currentCol % 2 == 0)
        {
            currentRow++;
        }

        currentCol++;
        delay = 0;
        while (MapDataManager.IsInBoard(currentCol, currentRow))
        {
            TileSlot slot = mapDataManager.getTileSlot(currentCol, currentRow);
            Observable.Timer(TimeSpan.FromSeconds(delay)).Subscribe(__ =>
            {
                SpecialBlockController.Instance.AddTile(slot);
            }).AddTo(this);

            if (currentCol % 2 == 0)
            {
                currentRow++;
            }

            currentCol++;
            delay += GameDefine.ROCKET_INTERVAL;
        }
    }

    /// <summary>
    /// This mirrors RunTo2by7 on the other diagonal: moving left, the row rises when leaving an
    /// even column, and moving right, it drops when leaving an odd one. From (2,4), the left arm
    /// visits (1,5) and (0,5), and the right arm visits (3,4), (4,3) and (5,3).
    /// </summary>
    private void RunTo11by5()
    {
        MapDataManager mapDataManager = Singleton<MapDataManager>.Instance;
        int currentCol = _connectedSlot.col;
        int currentRow = _connectedSlot.row;
        float delay = 0;

        if (currentCol % 2 == 0)
        {
            currentRow++;
        }

        currentCol--;
        while (MapDataManager.IsInBoard(currentCol, currentRow))
        {
            TileSlot slot = mapDataManager.getTileSlot(currentCol, currentRow);
            Observable.Timer(TimeSpan.FromSeconds(delay)).Subscribe(__ =>
            {
                SpecialBlockController.Instance.AddTile(slot);
            }).AddTo(this);

            if (currentCol % 2 == 0)
            {
                currentRow++;
            }

            currentCol--;
            delay += GameDefine.ROCKET_INTERVAL;
        }

        currentCol = _connectedSlot.col;
        currentRow = _connectedSlot.row;
        if (currentCol % 2 == 1)
        {
            currentRow--;
        }

        currentCol++;
        delay = 0;
        while (MapDataManager.IsInBoard(currentCol, currentRow))
        {
            TileSlot slot = mapDataManager.getTileSlot(currentCol, currentRow);
            Observable.Timer(TimeSpan.FromSeconds(delay)).Subscribe(__ =>
            {
                SpecialBlockController.Instance.AddTile(slot);
            }).AddTo(this);

            if (currentCol % 2 == 1)
            {
                currentRow--;
            }

            currentCol++;
            delay += GameDefine.ROCKET_INTERVAL;
        }
    }

    /// <summary>
    /// The column stays fixed while one arm decreases the row and the other increases it; from row
    /// 4, one arm visits rows 3, 2 and so on while the other visits 5, 6 and so on, each until
    /// leaving the board.
    /// </summary>
    private void RunTo12by6()
    {
        MapDataManager mapDataManager = Singleton<MapDataManager>.Instance;
        int currentCol = _connectedSlot.col;
        int currentRow = _connectedSlot.row;
        float delay = 0;

        currentRow--;
        while (MapDataManager.IsInBoard(currentCol, currentRow))
        {
            TileSlot slot = mapDataManager.getTileSlot(currentCol, currentRow);
            Observable.Timer(TimeSpan.FromSeconds(delay)).Subscribe(__ =>
            {
                SpecialBlockController.Instance.AddTile(slot);
            }).AddTo(this);

            currentRow--;
            delay += GameDefine.ROCKET_INTERVAL;
        }

        currentRow = _connectedSlot.row;
        currentRow++;
        delay = 0;
        while (MapDataManager.IsInBoard(currentCol, currentRow))
        {
            TileSlot slot = mapDataManager.getTileSlot(currentCol, currentRow);
            Observable.Timer(TimeSpan.FromSeconds(delay)).Subscribe(__ =>
            {
                SpecialBlockController.Instance.AddTile(slot);
            }).AddTo(this);

            currentRow++;
            delay += GameDefine.ROCKET_INTERVAL;
        }
    }

    public override void OnReturnToPool()
    {
        base.OnReturnToPool();
        transform.localEulerAngles = new Vector3(0, 0, 0);
        // Cleared so that turn-end rotations are ignored until the next creation completes.
        _isCreated = false;
        if (_effect != null)
        {
            // The shared effect object goes back to EffectFactory along with the rocket.
            EffectFactory.Instance.ReturnEffect(_effect.gameObject);
        }
        RemoveUfoReadyEffect();

    }

}
