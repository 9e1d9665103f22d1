/*
 * First-person controller for a networked player, where only the owning client reads input. Start
 * shows the local player its camera and hides its own model and gun; remote players show their
 * model and gun but no camera. Outside the "Game" scene, Update hides UI, gun and model and stops.
 * In the Game scene it locks the cursor, then runs movement, mouse look, jump and the bunny-hop
 * timer each frame. Jumping and the timer share timeSinceLastJump and hopCombo to scale
 * currentMoveSpeed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Mirror;

[RequireComponent(typeof(CharacterController))]
public class MultiplayerPlayerController : NetworkBehaviour
{
    /// <summary>
    /// Horizontal speed, written only by HandleJump and UpdateBunnyHop; until the first jump it
    /// keeps its serialized value.
    /// </summary>
    public float currentMoveSpeed;
    [Header("Movement Settings")]
    public float baseMoveSpeed = 12f;              // Базовая скорость
    public float maxBunnyHopSpeed = 28f;           // Максимальная скорость при комбо
    public float speedIncreasePerHop = 2f;         // Прирост скорости за каждый успешный прыжок
    public float rotationSpeed = 10f;              // Скорость поворота мыши
    /// <summary>
    /// Camera pitch in degrees, kept within -90..90 by HandleRotation.
    /// </summary>
    private float cameraAngle = 2.0f;              // Угол наклона камеры

    [Header("Jump Settings")]
    public float jumpForce;
    public float gravity;
    private Vector3 velocity;
    private bool isGrounded;

    [Header("Bunny Hop Timing")]
    public float hopTimeWindow; // Время в секундах для выполнения ББХ
    /// <summary>
    /// Grows every frame in UpdateBunnyHop and returns to 0 on each jump.
    /// </summary>
    private float timeSinceLastJump = 0f;
    private const int maxHopCombo = 20;
    public int hopCombo = 0;

    [Header("Camera settings")]
    public GameObject playerCamera; // Камера игрока
    public Transform cameraHolder; // Держатель для вращения камеры

    [Header("Components")]
    public CharacterController characterController; // CharacterController для перемещения и прыжков
    public GameObject UI; // UI-элементы

    public GameObject playerModel;
    public GameObject playerGun;

    [Header("Weapon Settings")]
    public NetworkedWeapon networkedWeapon;

    private void Start()
    {
        if (!isLocalPlayer)
        {
            UI.SetActive(false);
            playerCamera.SetActive(false);
            playerGun.SetActive(true);
            playerModel.SetActive(true);
        }
        else
        {
            UI.SetActive(false);
            playerCamera.SetActive(true);
            playerGun.SetActive(false);
            playerModel.SetActive(false);
        }
    }

    private void Update()
    {
        if (!isLocalPlayer)
        {
            return;
        }

        if (SceneManager.GetActiveScene().name != "Game")
        {
            UI.SetActive(false);
            playerGun.SetActive(false);
            playerModel.SetActive(false);
            return;
        }
        else
        {
            UI.SetActive(true);
            playerGun.SetActive(true);
        }


        // Блокировка и скрытие курсора
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        // Movement runs before HandleJump, so the jump uses this frame's grounded check and its
        // upward velocity is applied on the next frame's Move.
        Movement();
        HandleRotation(); // Вращение мышкой

        HandleJump();
        UpdateBunnyHop();
    }

    private void Movement()
    {
        isGrounded = characterController.isGrounded;
        if (isGrounded && velocity.y < 0)
        {
            // A small downward speed keeps the controller pressed to the ground so isGrounded
            // stays true, instead of fall speed building up while standing.
            velocity.y = -2f;
        }

        float horizontal = Input.GetAxis("Horizontal");
        float vertical = Input.GetAxis("Vertical");

        // Вычисление направления перемещения
        Vector3 moveDirection = (transform.right * horizontal + transform.forward * vertical).normalized;

        // Применение гравитации
        velocity.y += gravity * Time.deltaTime;
        // Horizontal and vertical motion are applied as two separate moves: the first at
        // currentMoveSpeed, the second from the gravity-driven velocity.
        characterController.Move(moveDirection * currentMoveSpeed * Time.deltaTime);
        characterController.Move(velocity * Time.deltaTime);
    }
    private void UpdateBunnyHop()
    {
        timeSinceLastJump += Time.deltaTime;

        // With hopTimeWindow 0.5, half a second without jumping clears the combo and drops speed
        // back to baseMoveSpeed.
        if (timeSinceLastJump > hopTimeWindow && hopCombo > 0)
        {
            hopCombo = 0;
            currentMoveSpeed = baseMoveSpeed;
        }
    }

    void HandleJump()
    {
        if (Input.GetButtonDown("Jump") && isGrounded)
        {
            // Применение силы прыжка
            velocity.y = Mathf.Sqrt(jumpForce * -2f * gravity);

            // Проверка ББХ
            if (timeSinceLastJump <= hopTimeWindow)
            {
                // Успешный ББХ, увеличиваем комбо и скорость
                hopCombo++;
                // With defaults 12, 2 and 28: combo 2 gives 16, combo 8 gives 28, and combo 9
                // would give 30 but is capped at 28.
                currentMoveSpeed = Mathf.Min(baseMoveSpeed + speedIncreasePerHop * hopCombo, maxBunnyHopSpeed);
            }
            else
            {
                // Первый прыжок без комбо
                hopCombo = 1;
                // A jump outside the window still starts a combo: with defaults, the speed becomes
                // 14.
                currentMoveSpeed = baseMoveSpeed + speedIncreasePerHop;
            }

            // Сброс таймера для следующего прыжка
            timeSinceLastJump = 0f;
        }
    }

    private void HandleRotation()
    {
        // Поворот объекта по оси Y
        float horizontalRotation = Input.GetAxis("Mouse X") * rotationSpeed;
        // Yaw turns the whole object, so transform.right and forward in Movement follow the mouse.
        transform.Rotate(Vector3.up * horizontalRotation);

        // Вращение камеры по оси X с ограничением
        float verticalRotation = Input.GetAxis("Mouse Y") * rotationSpeed;
        // Subtracting makes upward mouse motion lower the X angle, which tilts the camera up.
        cameraAngle -= verticalRotation;
        cameraAngle = Mathf.Clamp(cameraAngle, -90f, 90f);
        cameraHolder.localRotation = Quaternion.Euler(cameraAngle, 0f, 0f);
    }
}
