using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

/// <summary>
/// <b>Item</b> is a tabular data encapsulation object
/// for two way data binding capabilities.
/// </summary>
public sealed class Item : INotifyPropertyChanged
{
    #region "Event Capabilities"

    private PropertyChangedEventHandler onPropertyChanged;

    public event PropertyChangedEventHandler PropertyChanged
    {
        // Synchronized instance accessors lock the Item itself, so subscribing and unsubscribing
        // from several threads does not lose handlers.
        [MethodImpl(MethodImplOptions.Synchronized)]
        add
        {
            onPropertyChanged += value;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove
        {
            onPropertyChanged -= value;
        }
    }

    #endregion

    #region "Publics"

    #region "Property Tags"

    private String _text = string.Empty;
    private float _weight = 0.0f;
    private String _narration = string.Empty;
    private bool _hasShape = false;
    private String _shapePath = string.Empty;

    public String Text
    {
        get
        {
            return this._text;
        }

        set
        {
            this._text = value;
            // Raised on every set, even when the value does not change.
            NotifyPropertyChanged(StringTable.GetString(-123694162));
        }
    }

    public float Weight
    {
        get
        {
            return this._weight;
        }

        set
        {
            this._weight = value;
            NotifyPropertyChanged(StringTable.GetString(-123694183));
        }
    }

    public String Narration
    {
        get
        {
            return this._narration;
        }

        set
        {
            this._narration = value;
            NotifyPropertyChanged(StringTable.GetString(-123694186));
        }
    }

    /// <summary>
    /// Reflects only SetShapePath. Setting the Narration property does not change it.
    /// </summary>
    public bool HasShape()
    {
        return this._hasShape;
    }

    public String GetShapePath()
    {
        return this._shapePath;
    }

    public void SetShapePath(String pShapePath)
    {
        // Unlike the properties, this raises no PropertyChanged. After one call HasShape stays
        // true, since nothing shown resets it.
        this._shapePath = pShapePath;
        this._hasShape = true;
    }

    #endregion

    #region "Constructors"

    /// <summary>
    /// Default Constructor
    /// </summary>
    public Item() { }

    /// <summary>
    /// Primary Constructor for directly assigning Text
    /// </summary>
    public Item(String pText)
    {
        // Goes through the setter, but no handler can be subscribed yet, so nothing is raised.
        this.Text = pText;
    }

    public Item(String pText, float pWeight)
    {
        this.Text = pText;
        this.Weight = pWeight;
    }

    #endregion

    #endregion

    #region "Private Methods"

    /// <summary>
    /// Event Handler used to notify changes in this Model to its subscribers
    /// </summary>
    private void NotifyPropertyChanged(String info)
    {
        if (onPropertyChanged != null)
        {
            onPropertyChanged(this, new PropertyChangedEventArgs(info));
        }
    }
    #endregion
}
