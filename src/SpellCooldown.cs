/*
 * Counts a cooldown down each frame and shows its progress on a UISlider that must be on the same
 * GameObject. IsUseSpell succeeds only after the timer drops below zero, and then it restarts the
 * timer at coolTimeMax.
 */
using UnityEngine;

public class SpellCooldown : MonoBehaviour
{
    public float coolTimeMax = 0.5f;          // 	스킬 리사이클 타임

    private float coolTime;                       // 	현재 시간
    private UISlider silder;


    private void Start()
    {
        silder = GetComponent<UISlider>();
        coolTime = coolTimeMax;
    }

    public bool IsUseSpell()
    {        // 	스킬을 사용할수 있는가 ? 
        if (coolTime < 0f)
        {
            coolTime = coolTimeMax;                     // 	다시 쿨타임으로 돌려준다 .
            return true;
        }
        else
            return false;
    }

    public void Fire()
    {
        if (IsUseSpell())
        {
        }
    }

    private void OnPress()
    {
        Fire();
    }

    void Update()
    {
        if (coolTime > 0)
        {

            coolTime -= Time.deltaTime;

            // The fraction of the cooldown that has elapsed. For example, with coolTimeMax 0.5 and
            // coolTime 0.2, this gives 1 - 0.4 = 0.6.
            float percent = 1 - (coolTime / coolTimeMax);

            silder.value = percent;

        }
    }
}
