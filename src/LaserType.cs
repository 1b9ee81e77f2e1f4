namespace VELNONIA.OzData
{
    /// <summary>
    /// 激光器类型
    /// </summary>
    public enum LaserType
    {
        _10CH
    }
}
