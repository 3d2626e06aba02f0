namespace QuaneRen.Devices
{
    /// <summary>
    /// Обработчик сообщений от весов.
    /// </summary>
    /// <param name="sender">Весы.</param>
    /// <param name="e">Сообщение.</param>
    public delegate void ScaleMessageEventHandler(object sender, ScaleMessageArgs e);
}
