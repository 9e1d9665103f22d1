/*
 * Handles hitscan shooting: the owning client requests shots while Fire1 is held, and the server
 * rate-limits them and raycasts from the camera. The server damages any collider tagged Player,
 * then tells every client to animate a trail from the fire point to the hit point or to the end of
 * the range.
 */
using UnityEngine;
using Mirror;

public class ShootingScript : NetworkBehaviour
{
    public Transform firePoint;
    public GameObject bulletTrailPrefab;  // Prefab для следа пули
    public Camera playerCamera;
    public float fireRate = 0.5f;  // Время между выстрелами
    private float nextFireTime = 0f;
    private float serverNextFireTime = 0f;
    public float bulletRange = 100f;
    public float trailSpeed = 100f;
    public int bulletDamage = 10;
    void Start()
    {
        if (!isLocalPlayer) return;
        if (playerCamera == null)
        {
            playerCamera = GetComponentInChildren<Camera>();
        }
    }

    void Update()
    {
        if (!isLocalPlayer) return;

        // Client-side cooldown: with fireRate 0.5, a shot at time 2.0 blocks the next request
        // until 2.5.
        if (Input.GetButton("Fire1") && Time.time >= nextFireTime)
        {
            CmdShoot();
            nextFireTime = Time.time + fireRate;
        }
    }

    [Command]
    void CmdShoot()
    {
        // The server keeps its own cooldown, so commands sent faster still give at most one shot
        // per fireRate.
        if (Time.time < serverNextFireTime) return;
        serverNextFireTime = Time.time + fireRate;

        Ray ray = new Ray(playerCamera.transform.position, playerCamera.transform.forward);
        RaycastHit hit;

        if (Physics.Raycast(ray, out hit, bulletRange))
        {
            if (hit.collider.CompareTag("Player"))
            {
                hit.collider.GetComponent<Health>().TakeDamage(bulletDamage);
            }
            RpcSpawnBulletEffect(hit.point, true);
        }
        else
        {
            // On a miss the trail ends at full range along the ray.
            RpcSpawnBulletEffect(ray.GetPoint(bulletRange), false);
        }
    }

    [ClientRpc]
    void RpcSpawnBulletEffect(Vector3 endPosition, bool isHit)
    {
        GameObject trail = Instantiate(bulletTrailPrefab, firePoint.position, Quaternion.identity);
        StartCoroutine(MoveTrail(trail.transform, firePoint.position, endPosition, trailSpeed));
    }

    System.Collections.IEnumerator MoveTrail(Transform trail, Vector3 start, Vector3 end, float speed)
    {
        float distance = Vector3.Distance(start, end);
        // A 50-unit path at speed 100 gives 0.5 s; a zero distance skips the loop and snaps to the
        // end.
        float duration = distance / speed;
        float elapsed = 0;

        while (elapsed < duration)
        {
            trail.position = Vector3.Lerp(start, end, elapsed / duration);
            elapsed += Time.deltaTime;
            yield return null;
        }

        trail.position = end;
        // Destruction waits for the TrailRenderer's time so the trail can fade out first.
        Destroy(trail.gameObject, trail.GetComponent<TrailRenderer>().time);
    }
}
