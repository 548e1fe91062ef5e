// Stand-in for the game: SpawnAbility, the Dead Raiser's projectile that raises tame summons.
using UnityEngine;

public class SpawnAbility : MonoBehaviour
{
    public GameObject[] m_spawnPrefab = new GameObject[0];

    private Character m_owner;

    /// <summary>
    /// Frames from the cast until the projectile lands.
    /// </summary>
    private int m_flightFrames = 3;

    public void Setup(Character owner)
    {
        m_owner = owner;
    }

    /// <summary>
    /// Once landed, raises each summon near the caster, then the projectile is gone.
    /// </summary>
    private void Update()
    {
        if (--m_flightFrames > 0)
        {
            return;
        }

        foreach (GameObject prefab in m_spawnPrefab)
        {
            Vector3 position = m_owner.transform.position + new Vector3(Random.Range(-2f, 2f), 0f, 2f);
            Instantiate(prefab, position, m_owner.transform.rotation);
        }

        Destroy(gameObject);
    }
}
