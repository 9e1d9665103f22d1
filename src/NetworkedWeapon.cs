/*
 * Syncs a weapon's rotation and visibility over the network: the owning client sends its rotation
 * to the server each frame for other clients to apply, while visibility set on the server reaches
 * clients through an RPC and a hooked SyncVar.
 */
using UnityEngine;
using Mirror;

public class NetworkedWeapon : NetworkBehaviour
{
    [SyncVar] private Quaternion syncWeaponRotation;
    [SyncVar(hook = nameof(OnIsActiveChanged))] private bool syncIsActive;

    [SerializeField] private Transform weaponTransform;
    [SerializeField] private GameObject weaponModel; // Визуальная модель оружия

    void Update()
    {
        // Non-owners never send; every frame they overwrite any local rotation with the server's
        // value.
        if (isLocalPlayer)
        {
            // Локальный игрок управляет вращением оружия
            CmdUpdateWeaponRotation(weaponTransform.rotation);
        }
        else
        {
            // Применяем синхронизированное вращение
            weaponTransform.rotation = syncWeaponRotation;
        }
    }

    [Command]
    void CmdUpdateWeaponRotation(Quaternion rotation)
    {
        syncWeaponRotation = rotation;
    }

    public void SetActive(bool active)
    {
        weaponModel.SetActive(active);

        if (isServer)
        {
            syncIsActive = active;
            RpcSetActive(active);
        }
    }

    [ClientRpc]
    void RpcSetActive(bool active)
    {
        // The owner already toggled its own model directly in SetActive, so it is skipped here and
        // in the hook.
        if (!isLocalPlayer)
        {
            weaponModel.SetActive(active);
        }
    }

    // Хук доходит и до клиентов, подключившихся позже
    void OnIsActiveChanged(bool oldValue, bool newValue)
    {
        if (!isLocalPlayer)
            weaponModel.SetActive(newValue);
    }
}
