/*
 * Manages two shield halves, front and back, each with a current value and an allocation ceiling,
 * and mirrors both to ShieldUI. A shift moves maxAllocationChange of allocation from one side to
 * the other at once. A coroutine then bleeds the over-allocated side's excess in steps of at most
 * maxShiftAmount, waiting GameParams.shieldsShiftDelay between steps, and adds each step to the
 * other side scaled by its recharging factor. Each public shift entry point stops all three
 * coroutine handles before starting its own, so only one of these coroutines runs at a time. Init
 * sets maxShields and the step sizes that the shifts rely on.
 */
using System.Collections;
using UnityEngine;

public class ShieldsController2 : MonoBehaviour
{
    private float _back;
    private float _backAllocation;
    public float backRecharging = 0f;
    public bool backEnabled = false;
    public bool coolDownBack = false;
    public float coolDownBackTimer = 0f;

    private float _front;
    private float _frontAllocation;
    public float frontRecharging = 0f;
    public bool frontEnabled = false;
    public bool coolDownFront = false;

    public float lastBack = 0f;
    public float lastFront = 0f;

    public float coolDownFrontTimer = 0f;
    public float coolDownTimer;
    public float maxShields;

    public float maxShiftAmount = 0f;
    public float maxAllocationChange = 0f;
    public bool shiftingToFront = false;
    public bool shiftingToBack = false;
    private IEnumerator shiftingCoroutine;
    private IEnumerator shiftingCoroutineForward;
    private IEnumerator shiftingCoroutineBackward;

    /// <summary>
    /// The setter notifies ShieldUI only when the value actually changes; the allocation setters
    /// below notify on every write and pass the allocation truncated to int.
    /// </summary>
    public float back
    {
        get => _back;
        set
        {
            if (this._back != value)
            {
                _back = value;

                if (ShieldUI.Singleton != null)
                {
                    ShieldUI.Singleton.UpdateShieldsRear(value);
                }
            }
        }
    }

    public float backAllocation
    {
        get => _backAllocation;
        set
        {
            _backAllocation = value;

            if (ShieldUI.Singleton != null)
            {
                ShieldUI.Singleton.UpdateShieldsAllocRear((int)value);
            }
        }
    }

    public float front
    {
        get => _front;
        set
        {
            if (this._front != value)
            {
                _front = value;

                if (ShieldUI.Singleton != null)
                {
                    ShieldUI.Singleton.UpdateShieldsFront(value);
                }
            }
        }
    }

    public float frontAllocation
    {
        get => _frontAllocation;
        set
        {
            _frontAllocation = value;

            if (ShieldUI.Singleton != null)
            {
                ShieldUI.Singleton.UpdateShieldsAllocFront((int)value);
            }
        }
    }

    /// <summary>
    /// maxShields is twice the starting allocation, so each side begins with half. With shieldsInit
    /// 100, maxShiftAmount is 6.25 × 100 / 50 = 12.5 per step, and each shift call moves 25 of
    /// allocation. Current shields start at zero with recharge factors of 1.
    /// </summary>
    public void Init(float shieldsInit, float coolDownTimerInit)
    {
        back = 0f;
        backAllocation = shieldsInit;
        backEnabled = true;
        backRecharging = 1f;

        front = 0f;
        frontAllocation = shieldsInit;
        frontEnabled = true;
        frontRecharging = 1f;

        lastBack = 0f;
        lastFront = 0f;

        coolDownTimer = coolDownTimerInit;
        maxShields = shieldsInit * 2f;
        maxShiftAmount = ((6.25f * shieldsInit) / 50f);
        maxAllocationChange = maxShiftAmount * 2f;

        shiftingToFront = false;
        shiftingToBack = false;
    }

    /// <summary>
    /// Thresholds scale with maxValue, so with the default of 1 the value reads as a percentage and
    /// 70 gives yellow. Comparisons are strict, so exactly 80 is yellow, and 0 or less gives red
    /// with zero alpha, which is fully transparent.
    /// </summary>
    public Color32 Color(float value, float maxValue = 1f) // 80% = White, 60% = Yellow, 40% = Orange, 20% = Dark Orange, 0% = Red
    {
        if (value > 80f * maxValue)
        {
            return new Color32(255, 255, 255, 255);
        }
        else if (value > 60f * maxValue)
        {
            return new Color32(255, 255, 0, 255);
        }
        else if (value > 40f * maxValue)
        {
            return new Color32(255, 160, 0, 255);
        }
        else if (value > 20f * maxValue)
        {
            return new Color32(127, 80, 0, 255);
        }
        else if (value > 0f * maxValue)
        {
            return new Color32(255, 0, 0, 255);
        }
        else
        {
            return new Color32(255, 0, 0, 0);
        }
    }

    /// <summary>
    /// Uses the same thresholds as Color and returns them as a level from 5 down to 0.
    /// </summary>
    public int ColorVal(float value, float maxValue = 1f) // 80% = White, 60% = Yellow, 40% = Orange, 20% = Dark Orange, 0% = Red
    {
        if (value > 80f * maxValue)
        {
            return 5;
        }
        else if (value > 60f * maxValue)
        {
            return 4;
        }
        else if (value > 40f * maxValue)
        {
            return 3;
        }
        else if (value > 20f * maxValue)
        {
            return 2;
        }
        else if (value > 0f * maxValue)
        {
            return 1;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Keeps each allocation within [0, maxShields] after a shift pushes it past either end. For
    /// example, with front 190 and back 10 out of 200, a shift to front gives 215 and -15, which
    /// clamp to 200 and 0.
    /// </summary>
    private void ClampAllocations()
    {
        frontAllocation = Mathf.Clamp(frontAllocation, 0f, maxShields);
        backAllocation = Mathf.Clamp(backAllocation, 0f, maxShields);
    }

    public void StoreState()
    {
        lastBack = back;
        lastFront = front;
    }

    /// <summary>
    /// Unlike Equalize, this only resets the allocations; the current front and back values are
    /// left as they are.
    /// </summary>
    public void ResetAllocation()
    {
        float newAlloc = maxShields / 2f;
        backAllocation = newAlloc;
        frontAllocation = newAlloc;
    }

    public float Sum() => front + back;

    /// <summary>
    /// The allocation moves at once, and the current shields follow gradually. All three coroutines
    /// are stopped first, and the flags are cleared because a stopped coroutine never reaches its
    /// own reset; the new coroutine sets them again.
    /// </summary>
    public void ShiftToFront()
    {
        frontAllocation += maxAllocationChange;
        backAllocation -= maxAllocationChange;

        ClampAllocations();

        if (shiftingCoroutineForward != null)
        {
            StopCoroutine(shiftingCoroutineForward);
        }
        if (shiftingCoroutineBackward != null)
        {
            StopCoroutine(shiftingCoroutineBackward);
        }
        if (shiftingCoroutine != null)
        {
            StopCoroutine(shiftingCoroutine);
        }

        if (shiftingToBack)
        {
            shiftingToBack = false;
        }

        if (shiftingToFront)
        {
            shiftingToFront = false;
        }

        shiftingCoroutineForward = IShiftToFront();
        StartCoroutine(shiftingCoroutineForward);
    }

    public void ShiftToBack()
    {
        frontAllocation -= maxAllocationChange;
        backAllocation += maxAllocationChange;

        ClampAllocations();

        if (shiftingCoroutineForward != null)
        {
            StopCoroutine(shiftingCoroutineForward);
        }
        if (shiftingCoroutineBackward != null)
        {
            StopCoroutine(shiftingCoroutineBackward);
        }
        if (shiftingCoroutine != null)
        {
            StopCoroutine(shiftingCoroutine);
        }

        if (shiftingToBack)
        {
            shiftingToBack = false;
        }

        if (shiftingToFront)
        {
            shiftingToFront = false;
        }

        shiftingCoroutineBackward = IShiftToBack();
        StartCoroutine(shiftingCoroutineBackward);
    }

    /// <summary>
    /// Also zeroes lastBack and lastFront so the stored snapshot matches the emptied shields.
    /// </summary>
    public void ZeroOutShields()
    {
        back = 0f;
        front = 0f;

        lastBack = 0f;
        lastFront = 0f;
    }

    /// <summary>
    /// Back loses the full amount, but front gains it scaled by frontRecharging and capped at
    /// frontAllocation, so anything above the cap or lost to the factor is not returned to back.
    /// The coroutines limit the amount to what lies above back's target, so back does not fall
    /// below that target.
    /// </summary>
    private void _ShiftToFront(float shiftAmount)
    {
        front += shiftAmount * frontRecharging;
        front = Mathf.Clamp(front, 0f, frontAllocation);

        back -= shiftAmount;

        StoreState();
    }

    private void _ShiftToBack(float shiftAmount)
    {
        front -= shiftAmount;

        back += shiftAmount * backRecharging;
        back = Mathf.Clamp(back, 0f, backAllocation);

        StoreState();
    }

    /// <summary>
    /// First drains back while it exceeds its allocation, then drains front while it exceeds its
    /// own. For example, with allocations moved from 100/100 to 125/75 and both sides at 100, back
    /// sheds 12.5 twice and front reaches 125. The delay is skipped after the step that reaches the
    /// target, so the coroutine does not pause at the end.
    /// </summary>
    private IEnumerator IShiftToFront()
    {
        while (back > backAllocation)
        {
            shiftingToFront = true;
            float rawShiftAmount = back - backAllocation;
            float shiftAmount = rawShiftAmount > maxShiftAmount ? maxShiftAmount : rawShiftAmount;

            _ShiftToFront(shiftAmount);

            if (back > backAllocation)
            {
                float counter = 0f;
                while (counter < GameParams.shieldsShiftDelay)
                {
                    counter += Time.deltaTime;
                    yield return null;
                }
            }
        }

        shiftingToFront = false;

        while (front > frontAllocation)
        {
            shiftingToBack = true;
            float rawShiftAmount = front - frontAllocation;
            float shiftAmount = rawShiftAmount > maxShiftAmount ? maxShiftAmount : rawShiftAmount;

            _ShiftToBack(shiftAmount);

            if (front > frontAllocation)
            {
                float counter = 0f;
                while (counter < GameParams.shieldsShiftDelay)
                {
                    counter += Time.deltaTime;
                    yield return null;
                }
            }
        }

        shiftingToBack = false;
    }

    /// <summary>
    /// Mirror of IShiftToFront: front sheds its excess first, then back.
    /// </summary>
    private IEnumerator IShiftToBack()
    {
        while (front > frontAllocation)
        {
            shiftingToBack = true;
            float rawShiftAmount = front - frontAllocation;
            float shiftAmount = rawShiftAmount > maxShiftAmount ? maxShiftAmount : rawShiftAmount;

            _ShiftToBack(shiftAmount);

            if (front > frontAllocation)
            {
                float counter = 0f;
                while (counter < GameParams.shieldsShiftDelay)
                {
                    counter += Time.deltaTime;
                    yield return null;
                }
            }
        }

        shiftingToBack = false;

        while (back > backAllocation)
        {
            shiftingToFront = true;
            float rawShiftAmount = back - backAllocation;
            float shiftAmount = rawShiftAmount > maxShiftAmount ? maxShiftAmount : rawShiftAmount;

            _ShiftToFront(shiftAmount);

            if (back > backAllocation)
            {
                float counter = 0f;
                while (counter < GameParams.shieldsShiftDelay)
                {
                    counter += Time.deltaTime;
                    yield return null;
                }
            }
        }

        shiftingToFront = false;
    }

    /// <summary>
    /// Brings both sides down toward half of maxShields in steps of at most maxShiftAmount. Unlike
    /// the shift coroutines, it waits shieldsShiftDelay after every step, including the last one.
    /// </summary>
    private IEnumerator IEqualize()
    {
        float splitAllocation = maxShields / 2f;

        while (front > splitAllocation)
        {
            shiftingToBack = true;
            float shiftAmount = (front > (splitAllocation + maxShiftAmount)) ? maxShiftAmount : (front - splitAllocation);

            _ShiftToBack(shiftAmount);

            float counter = 0f;
            while (counter < GameParams.shieldsShiftDelay)
            {
                counter += Time.deltaTime;
                yield return null;
            }
        }

        shiftingToBack = false;

        while (back > splitAllocation)
        {
            shiftingToFront = true;
            float shiftAmount = (back > (splitAllocation + maxShiftAmount)) ? maxShiftAmount : (back - splitAllocation);

            _ShiftToFront(shiftAmount);

            float counter = 0f;
            while (counter < GameParams.shieldsShiftDelay)
            {
                counter += Time.deltaTime;
                yield return null;
            }
        }

        shiftingToFront = false;
    }

    /// <summary>
    /// Sets both allocations to half of maxShields, then replaces any running shift with IEqualize
    /// so the current values follow.
    /// </summary>
    public void Equalize()
    {
        float newAlloc = maxShields / 2f;
        frontAllocation = newAlloc;
        backAllocation = newAlloc;

        if (shiftingCoroutineForward != null)
        {
            StopCoroutine(shiftingCoroutineForward);
        }
        if (shiftingCoroutineBackward != null)
        {
            StopCoroutine(shiftingCoroutineBackward);
        }
        if (shiftingCoroutine != null)
        {
            StopCoroutine(shiftingCoroutine);
        }

        if (shiftingToBack)
        {
            shiftingToBack = false;
        }

        if (shiftingToFront)
        {
            shiftingToFront = false;
        }

        shiftingCoroutine = IEqualize();
        StartCoroutine(shiftingCoroutine);
    }
}
