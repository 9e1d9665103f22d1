/*
 * Holds a player's health on the server and lets Mirror copy it to clients through the SyncVar.
 * The server sets it to the maximum in Start, lowers it in TakeDamage and calls RpcDie when it
 * reaches zero, while the hook redraws the text only for the local player.
 */
using Mirror;
using UnityEngine;
using TMPro;

public class Health : NetworkBehaviour
{
    [SerializeField] private float maxHealth = 100f;
    [SyncVar(hook = nameof(OnHealthChanged))]
    public float currentHealth;
    [SerializeField] private TMP_Text healthText;

    private void Start()
    {
        if (isServer)
            currentHealth = maxHealth;
        healthText.text = currentHealth.ToString();
    }
    public void TakeDamage(float amount)
    {
        // Только сервер может изменять здоровье
        if (!isServer) return;
        // Hits on a player already at zero are ignored, so RpcDie is not sent a second time.
        if (currentHealth <= 0f) return;
        currentHealth -= amount;
        healthText.text = currentHealth.ToString();
        if (currentHealth <= 0f)
        {
            currentHealth = 0f;
            RpcDie();
        }
    }
    // Хук синхронизации — срабатывает у всех клиентов при изменении currentHealth
    private void OnHealthChanged(float oldValue, float newValue)
    {
        if (isLocalPlayer)
            UpdateHealthText(newValue);
    }
    private void UpdateHealthText(float value)
    {
        if (healthText != null)
            healthText.text = value.ToString("F0");
    }
    // Сервер вызывает, все клиенты получают
    [ClientRpc]
    void RpcDie()
    {
        Debug.Log("Player died!");
    }
}
