/*
 * Presents one file or folder data model to the view, showing a file by its name without extension
 * and a folder by its full display name. It listens to the data model and passes its property
 * changes on, but only for property names this view model also has, so a bound view refreshes just
 * those.
 */
namespace Ellemex.Framework.Picker.ViewModels
{
  using System;

  using System.Windows.Media;

  using Ellemex.Framework.Picker.DataLibrary;
  using Ellemex.Framework.Picker.DataModel;
  using System.IO;
  using System.ComponentModel;

  public class FileItemViewModel : NotifyPropertyChangedImpl
  {
    internal FileItemViewModel(FileItemDataModel dataModel, FolderItemViewModel parentItem)
    {
      // A null data model raises ArgumentNullException, which is reported through
      // CustomExtensions.Assert and then rethrown to the caller.
      try
      {
        if (dataModel == null)
        {
          throw new ArgumentNullException("dataModel");
        }

        this.DataModel = dataModel;
        this.Parent = parentItem;


        if (dataModel.IsFolder)
        {
          this.DisplayName = this.DataModel.DisplayName;
        }
        else
        {
          // For example, a file whose display name is "report.txt" is shown as "report".
          this.DisplayName = System.IO.Path.GetFileNameWithoutExtension(this.DataModel.DisplayName);
        }

        this.DataModel.PropertyChanged += new PropertyChangedEventHandler(DataModel_PropertyChanged);

      }
      catch (Exception ex)
      {
        CustomExtensions.Assert(ex);
        throw;
      }
    }

    public FileItemDataModel DataModel { get; protected set; }

    public bool IsValid { get { return this.DataModel != null; } }
    public FolderItemViewModel Parent { get; protected set; }

    public string DisplayName { get; set; }

    public string Extension
    {
      get
      {
        System.Diagnostics.Trace.Assert(!this.IsFolder);
        // With no data model, the extension of an empty string is returned, which is empty.
        return  Path.GetExtension(this.DataModel != null ? this.DataModel.DisplayName : string.Empty);
      }
    }

    public Uri Uri
    {
      get
      {
        if (this.DataModel == null)
        {
          return null;
        }
        else
        {
          return this.DataModel.Uri;
        }
      }
    }

    public bool IsFolder 
    { 
        get 
        { 
            return (this.DataModel != null) && this.DataModel.IsFolder; 
        } 
    }

    public ImageSource SmallIcon
    {
      get
      {
        if (this.DataModel != null)
        {
          // The cast needs every item whose data model is a folder to be a FolderItemViewModel; an
          // open folder shows the open icon.
          if (IsFolder && ((FolderItemViewModel)this).IsOpen)
          {
            return this.DataModel.SmallIconOpen;
          }
          return this.DataModel.SmallIcon;
        }
        return null;
      }
    }

    /// <summary>
    /// Names are looked up case-sensitively; DisplayName is worked out again before the event is
    /// passed on, so listeners read the new value.
    /// </summary>
    private void DataModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // only report properties that we have in this view model
      if (TypeDescriptor.GetProperties(this).Find(e.PropertyName, false) != null)
      {
        if (e.PropertyName == "DisplayName")
        {
          // Refreshed as the constructor sets it, so the view reads the new name.
          this.DisplayName = this.IsFolder ? this.DataModel.DisplayName : Path.GetFileNameWithoutExtension(this.DataModel.DisplayName);
        }
        ReportPropertyChanged(e);
      }
    }

    public override string ToString()
    {
      return this.DisplayName;
    }
  }
}
