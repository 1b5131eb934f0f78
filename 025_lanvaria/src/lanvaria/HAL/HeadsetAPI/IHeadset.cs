using System;

namespace lanvaria.HAL.HeadsetAPI
{
    /// <summary>
    /// A vendor-neutral headset plugin. The Headset_ methods are commands sent to the device, while
    /// the Headset_On events report actions the user takes on the device.
    /// </summary>
    public interface IHeadset
    {
        /// <summary>Инициализировать плагин с заданными параметрами</summary>
        bool Headset_Initialize(string parameters);
        /// <summary>Остановить работу плагина</summary>
        void Headset_Dispose();

        /// <summary>Проверка подключения устройства</summary>
        bool Headset_IsAttached { get; }

        /// <summary>Зазвонить (аппаратно)</summary>
        void Headset_StartRinging();
        /// <summary>Остановить звонок (аппаратно)</summary>
        void Headset_StopRinging();

        /// <summary>Трубку взяли (снял трубку, нажал кнопку на аксессуаре)</summary>
        void Headset_HookUp();
        /// <summary>Трубку положили (положил трубку, нажал кнопку на аксессуаре)</summary>
        void Headset_HookDown();
        /// <summary>Нажать кнопку удержания (или аналог)</summary>
        void Headset_Hold();
        /// <summary>Убрать удержание</summary>
        void Headset_Unhold();
        /// <summary>Отключить динамик</summary>
        void Headset_Mute();
        /// <summary>Подключить динамик</summary>
        void Headset_Unmute();

        /// <summary>Внутреннее устройство микрофона</summary>
        string Headset_AudioInput { get; }
        /// <summary>Внутреннее устройство динамика</summary>
        string Headset_AudioOutput { get; }

        // **************************************************
        // События с устройства (от пользователя)
        // **************************************************

        /// <summary>Событие от устройства: трубку взяли</summary>
        event Action Headset_OnHookup;
        /// <summary>Событие от устройства: трубку положили</summary>
        event Action Headset_OnHookdown;
        /// <summary>Событие от устройства: нажали кнопку удержания</summary>
        event Action Headset_OnHold;
        /// <summary>Событие от устройства: отпустили кнопку удержания</summary>
        event Action Headset_OnUnhold;
        /// <summary>Событие от устройства: отключен динамик</summary>
        event Action Headset_OnMute;
        /// <summary>Событие от устройства: включен динамик</summary>
        event Action Headset_OnUnmute;
    }

    /// <summary>
    /// Phone call state kept on the client side: idle, ringing, dialling, active or held.
    /// </summary>
    enum PState
    {
        Idle,     // Не установлен вызов
        Incoming, // Входящий вызов. Телефон звонит
        Outgoing, // Выполняется исходящий вызов. Номер набран. Ожидание ответа абонента
        InCall,   // Вызов активен
        OnHold    // Вызов удерживается
    }

    /// <summary>
    /// A reduced state set with no incoming or outgoing phases, only idle, in call and on hold.
    /// </summary>
    enum Jabra17State
    {
        Idle,     // Не установлен вызов
        InCall,   // Вызов активен
        OnHold    // Вызов удерживается
    }
}
