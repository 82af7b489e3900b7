namespace Brivono.Editors
{
    /// <summary>
    /// Tipo del tema del as aplicación.
    /// </summary>
    public enum AppThemeType
    {
        /// <summary>
        /// Valor predeterminado 
        /// </summary>
        Default = 0,

        /// <summary>
        /// El tema de Reely 
        /// </summary>
        Reely = 1,
    }
}
