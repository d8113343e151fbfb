/*
 * Creates a persistent DIContainer in Awake and registers an InputService built from the assigned
 * action asset as IInputService.
 */
using Code.Input;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Code.DI
{
    public class Bootstrapper : MonoBehaviour
    {
        [SerializeField] private InputActionAsset inputActionAsset;
        
        private void Awake()
        {
            var container = new GameObject("DIContainer").AddComponent<DIContainer>();
            container.Register<IInputService>(new InputService(inputActionAsset));
        }
    }
}
