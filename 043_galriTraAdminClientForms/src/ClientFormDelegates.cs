using lanvaria.Objects;

namespace galriTra.Admin.ClientForms
{
    /// <summary>
    /// Выбор формы в списке клиентских форм
    /// </summary>
    public delegate void FormListEventHandler(CClientForm ClientForm);

    /// <summary>
    /// Выход из редактирования формы
    /// </summary>
    public delegate void handler_Exit();

    /// <summary>
    /// Сохранение формы под новым именем
    /// </summary>
    public delegate void handler_SaveAs(string name);

    /// <summary>
    /// Сохранение формы только локально
    /// </summary>
    public delegate void handler_SaveLocal();

    /// <summary>
    /// Сохранение формы на сервере
    /// </summary>
    public delegate void handler_SaveServer();
}
