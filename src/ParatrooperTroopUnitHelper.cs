using UnityEngine;

public class ParatrooperTroopUnitHelper {

    private EntityController ec;
    private bool m_isFalling;
    private float m_distanceToFall; // distance between the ground and the aircraft when deploying
    private float m_distanceFallen; // distance between spawn position and when paratrooper got on ground
    private Vector3 m_fallDirection;

    public ParatrooperTroopUnitHelper(EntityController ec) {
        this.ec = ec;
    }

    public bool IsFalling() {
        return m_isFalling;
    }

    /// <summary>
    /// The paratrooper starts at the first transport level's minimum height above the ground plane,
    /// given as a negative z, and then falls toward z = 0.
    /// </summary>
    public void DeployFromTransport() {
        m_isFalling = true;

        float spawnHeight = 0;
        foreach (TroopLevelConfig config in TroopConfig.Get(TagEnum.transport).troopLevelConfigs) {
            spawnHeight = config.minHeight;
            break;
        }

        Vector3 origPos = ec.isobody.position;
        origPos.z = -spawnHeight;
        ec.isobody.ForcePosition2(origPos);

        // Falling moves along +z, so each step brings the unit closer to the ground.
        m_fallDirection = Vector3.forward;
        m_distanceToFall = Mathf.Abs(ec.isobody.position.z);

        //Start all the jumping earlier than this point runs the risk of desynchronizing the animation and sound effect
        ec.ChangeDisplayState(TagEnum.jump, TagEnum.NULL);

        Main.GetInstance().battleMgr.DeployParatrooper();
    }

    /// <summary>
    /// Each fixed step moves fallSpeed * fixedDeltaTime; e.g. speed 10 at 0.02s moves 0.2 per step,
    /// so a height of 1 lands in 5 steps.
    /// </summary>
    private void Fall() {
        float deltaTime = Time.fixedDeltaTime;
        Vector3 position = ec.isobody.position;
        Vector3 fallVelocity = position + m_fallDirection * deltaTime * GetFallSpeed();
        if (m_distanceToFall > 0) {

            float magnitude = m_fallDirection.magnitude;
            float distanceDelta = magnitude * deltaTime * GetFallSpeed() + 0.00001f;

            if (m_distanceToFall < distanceDelta) {
                // this is the last step, do no use full fall speed to keep it consistent
                float percentageDone = m_distanceFallen / distanceDelta;
                fallVelocity = position + m_fallDirection * deltaTime * GetFallSpeed() * percentageDone;
            }

            m_distanceFallen += distanceDelta;
            m_distanceToFall -= distanceDelta;
            // Once the remaining distance is used up, z is clamped to 0 so the unit ends exactly
            // on the ground instead of overshooting.
            if (m_distanceToFall < 0) {
                fallVelocity.z = 0;
            }
            ec.UpdatePositionAndWorldGrid(fallVelocity);
        }
    }

    public void FixedUpdate() {
        Fall();

        // Landing is detected one step after the distance reaches zero, so the idle animation
        // starts only once the unit is on the ground.
        if (m_isFalling && m_distanceToFall <= 0) {
            m_isFalling = false;

            if (ec.GetTroopHelper().isOnDefense) {
                StartIdleAnimation();
            }
        }
    }

    private float GetFallSpeed() {
        return ec.isobody.fallSpeed;
    }

    private void StartIdleAnimation() {
        if (ec.InSimulation) {
            ec.ChangeDisplayState(TagEnum.idle, TagEnum.NULL);
        }
    }
}
