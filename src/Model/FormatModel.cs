/*
 * Holds the font style, weight, family, size and text wrapping for a text view, each raising
 * change notifications through OnPropertyChanged so bound controls update. IsWrapped is a bool
 * view of Wrap, kept in step by the Wrap setter.
 */
using MVVM;

namespace SyviZa.Model;

public class FormatModel : ObservableObject
{
    private System.Windows.FontStyle _style;
    public System.Windows.FontStyle Style
    {
        get { return _style; }
        set { OnPropertyChanged(ref _style, value, nameof(Style)); }
    }

    private System.Windows.FontWeight _weight;
    public System.Windows.FontWeight Weight
    {
        get { return _weight; }
        set { OnPropertyChanged(ref _weight, value, nameof(Weight)); }
    }

    private System.Windows.Media.FontFamily _family;
    public System.Windows.Media.FontFamily Family
    {
        get { return _family; }
        set { OnPropertyChanged(ref _family, value, nameof(Family)); }
    }

    private System.Windows.TextWrapping _wrap;
    public System.Windows.TextWrapping Wrap
    {
        get { return _wrap; }
        set
        {
            OnPropertyChanged(ref _wrap, value, nameof(Wrap));
            // IsWrapped becomes true only for TextWrapping.Wrap; NoWrap and WrapWithOverflow both
            // give false. Setting IsWrapped directly does not change Wrap.
            IsWrapped = (value == System.Windows.TextWrapping.Wrap);
        }
    }

    private bool _isWrapped;
    public bool IsWrapped
    {
        get { return _isWrapped; }
        set { OnPropertyChanged(ref _isWrapped, value, nameof(IsWrapped)); }
    }

    private double _size;
    public double Size
    {
        get { return _size; }
        set { OnPropertyChanged(ref _size, value, nameof(Size)); }
    }
}
