namespace ObveNor.Silverlight.Controls.Commanding
{
    /// <summary>
    /// Parameterless CanExecute delegate
    /// </summary>
    public delegate bool CanExecuteDelegate();

    /// <summary>
    /// Parameterized CanExecute delegate
    /// </summary>
    /// <typeparam name="T">Argument type</typeparam>
    /// <param name="parameter">Parameter</param>
    /// <returns>True if CanExecute, otherwise false</returns>
    public delegate bool CanExecuteDelegate<in T>(T parameter);
}
