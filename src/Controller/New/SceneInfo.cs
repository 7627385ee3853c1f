/*
 * Describes one scene class by its Type and the SceneInfoAttribute found on it, and builds new
 * instances of that class by reflection. Name and Programmer are read from the attribute, the
 * starting Weight comes from its DefaultWeight, and each CreateInstance call records its outcome
 * in ErrorCode.
 */
using System;
using PrisaZo.Scenes.Attributes;

namespace PrisaZo.Controller.New
{
  public class SceneInfo : DrawableInfo
  {
    private SceneInfoAttribute mInfo;
    private Type mType;
    private string mTypeName;
    public SceneInfo(SceneInfoAttribute iInfo, Type iType)
      : base(null)
    {
      mInfo = iInfo;
      mType = iType;
      Name = iInfo.FriendlyName;
      mTypeName = iType.FullName;
      Weight = iInfo.DefaultWeight;
    }

    private SceneInfo() { }
    public Type GetSceneType() { return mType; }
    public SceneInfoAttribute GetSceneInfo() { return mInfo; }

    #region IAvInfo Members

    /// <summary>
    /// Create an instance of the scene represented by this info.
    /// </summary>
    /// <returns>The instance that was created.</returns>
    /// <exception cref="AvException">If an error occurs while trying to instantiate. Use ErrorCode for more information.</exception>
    public override Scenes.ADrawable CreateInstance()
    {
      try
      {
        // The parameterless constructor is found and invoked through reflection. A successful call
        // resets ErrorCode to 0.
        Scenes.ADrawable s = (Scenes.ADrawable)mType.GetConstructor(new Type[0]).Invoke(null);
        ErrorCode = 0;
        return s;
      }
      catch (Exception ex)
      {
        // ConstructorInfo.Invoke wraps an exception thrown inside the constructor in a
        // TargetInvocationException. The AvException is therefore taken from InnerException, and
        // its ErrorCode is copied before it is rethrown. Any other failure is rethrown with
        // ErrorCode unchanged.
        AvException av = ex.InnerException as AvException;
        if (av != null)
        {
          ErrorCode = av.ErrorCode;
          throw av;
        }
        throw ex;
      }
    }
    #endregion

    #region Properties
    [ExposedProperty("Scene name", "The name of the scene")]
    [ReadOnly]
    public override string Name
    {
      get { return mInfo.FriendlyName; }
    }

    public string Programmer
    {
      get { return mInfo.Programmer; }
    }

    public string TypeName
    {
      get { return mTypeName; }
      set { mTypeName = value; }
    }
    #endregion
  }
}
