using System.Collections.Generic;

/// <summary>
/// 未実装
/// </summary>
public class ObservableCollection<T> : List<T>
{
}
