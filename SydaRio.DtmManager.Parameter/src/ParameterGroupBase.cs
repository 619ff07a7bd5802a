/*
 * Implements a parameter group over a shared data model container. Group membership, labels and
 * loaded state are read and written through a fresh GroupOperations on the container's plain
 * access. Parameters are reached either through a cached raw ParameterBrowser on that same access
 * or through a lazily built accessor whose workflow applies the group's rules, plus the group's
 * filter rule when one exists. Subclasses supply the group access. Most operations first check
 * that the group exists and throw GroupNotFoundException otherwise. Load and Save move primary
 * serializable parameters through a length-prefixed binary stream.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor;
using SydaRio.DtmManager.Parameter.ParameterAccess;
using SydaRio.DtmManager.Parameter.Types;
using SydaRio.DtmManager.Parameter.Rules;
using SydaRio.DtmManager.Parameter.Exceptions;

using SydaRio.DtmManager.Utilities;
using System.IO;
using SydaRio.DtmManager.Parameter.Groups;
using SydaRio.DtmManager.Parameter.Parameter.Groups;


namespace SydaRio.DtmManager.Parameter
{
  internal abstract class ParameterGroupBase : IParameterGroup, IParameterModel, IParameterGroupPersistent
  {
    /// <summary>
    /// Source of every data model access here: GetAccess feeds group operations and the raw
    /// browser, and CreateWorkflow feeds the rule-driven parameter accessor.
    /// </summary>
    private readonly DataModelContainerBase _dataModelContainerBase;
    private readonly ITypeContext _typeContext;
    private readonly RulesCollection _rules;
    private readonly ValueSource _valueSource;

    private readonly IParameterGroupFilterRulesManager _groupFilterRulesManager;
    /// <summary>
    /// These three are created on first use and then kept for the object's lifetime, so the filter
    /// rule looked up when the accessor is built is not looked up again later.
    /// </summary>
    private IParameterBrowser _rawParameterAccess;
    private IParameterAccess _parameterAccess;
    private IParameterGroupAccess _groupAccess;

    protected ParameterGroupBase(string id,
                                 DataModelContainerBase dataModelContainerBase,
                                 ITypeContext typeContext,
                                 RulesCollection rules,
                                 ValueSource valueSource,
                                 IParameterGroupFilterRulesManager groupFilterRulesManager)
    {
      // The id is validated first, so an empty id is reported before any null dependency.
      if (String.IsNullOrEmpty(id))
        throw new ArgumentException("Invalid group id.", "id");

      if (dataModelContainerBase == null)
        throw new ArgumentNullException("dataModelContainerBase");
      if (typeContext == null)
        throw new ArgumentNullException("typeContext");
      if (rules == null)
        throw new ArgumentNullException("rules");

      if (groupFilterRulesManager == null)
        throw new ArgumentNullException("groupFilterRulesManager");

      Id = id;
      _dataModelContainerBase = dataModelContainerBase;
      _typeContext = typeContext;
      _rules = rules;
      _valueSource = valueSource;
      _groupFilterRulesManager = groupFilterRulesManager;

    }


    /// <summary>
    /// Called once per instance through GroupAccess, which caches the result.
    /// </summary>
    protected abstract IParameterGroupAccess CreateParameterGroupAccess();



    public string Id { get; private set; }

    /// <summary>
    /// Each get or set builds a new GroupOperations over the container's plain access and passes
    /// this group's Id.
    /// </summary>
    public ResourceToken Label
    {
      get { return CreateGroupOperations().GetGroupLabel(Id); }
      set { CreateGroupOperations().SetGroupLabel(Id, value); }
    }

    protected ITypeContext TypeContext
    {
      get
      {
        return _typeContext;
      }
    }
    protected RulesCollection Rules
    {
      get
      {
        return _rules;
      }
    }

    protected ValueSource ValueSource
    {
      get { return _valueSource; }
    }

    protected IParameterGroupFilterRulesManager ParameterGroupFilterRulesManager
    {
      get
      {
        return _groupFilterRulesManager;
      }
    }

    #region IParameterGroup Members

    /// <summary>
    /// Built once on first read by the virtual CreateParameterAccess and then reused. It sees
    /// parameters through the rule workflow, unlike the raw browser used by AddParameter, Load and
    /// Save.
    /// </summary>
    public IParameterAccess ParameterAccess
    {
      get
      {
        if (_parameterAccess == null)
          _parameterAccess = CreateParameterAccess();

        return _parameterAccess;
      }
    }

    public IParameterGroupAccess GroupAccess
    {
      get
      {
        if (_groupAccess == null)
          _groupAccess = CreateParameterGroupAccess();
        return _groupAccess;

      }
    }

    /// <summary>
    /// Shorthand for GetParameterIds with RootLevel only.
    /// </summary>
    public IEnumerable<String> ParameterIds
    {
      get
      {
        return GetParameterIds(GetGroupParameterOptions.RootLevel);
      }
    }

    /// <summary>
    /// Collects ids into a list that never holds the same id twice, then returns it wrapped
    /// read-only so callers cannot add to it.
    /// </summary>
    public IEnumerable<String> GetParameterIds(GetGroupParameterOptions options)
    {
      GroupOperations groupOperations = CreateGroupOperations();
      if (!GroupExists(groupOperations))
        throw new GroupNotFoundException(Id, String.Format("The group {0} doesn't exist.", Id));

      List<String> visitedGroupIds = new List<String>();
      visitedGroupIds.Add(Id);
      // CheckForFlags demands every bit it is given, so descendant groups are scanned only when
      // options contain Descendants, Primary and Secondary together; otherwise only this group is
      // scanned.
      if (options.CheckForFlags((int)(GetGroupParameterOptions.Descendants | GetGroupParameterOptions.Primary | GetGroupParameterOptions.Secondary)))
      {
        // ForEachGroupId visits all groups, and IsDescendantOf keeps those that lie below this
        // group.
        groupOperations.ForEachGroupId(delegate(string groupId)
        {

          if (groupOperations.IsDescendantOf(groupId, Id))
          {
            visitedGroupIds.Add(groupId);
          }
        });
      }
      List<string> listOfPotentialParameterValues = new List<string>();
      foreach (string groupId in visitedGroupIds)
      {
        groupOperations.ForEachParameterIdInGroup(groupId, delegate(string parameterId)
        {
          // The primary flag is read for this group's Id. A parameter is listed when Secondary is
          // asked and the flag is false, or when Primary is asked and the flag is true. Example:
          // with Primary only, a group holding primary P1 and non-primary P2 yields [P1].
          bool primaryFlag = groupOperations.GetPrimaryFlag(Id, parameterId);

          if (options.CheckForFlags((int)GetGroupParameterOptions.Secondary) && !primaryFlag && !listOfPotentialParameterValues.Contains(parameterId))
            listOfPotentialParameterValues.Add(parameterId);

          if (options.CheckForFlags((int)GetGroupParameterOptions.Primary) & primaryFlag && !listOfPotentialParameterValues.Contains(parameterId))
            listOfPotentialParameterValues.Add(parameterId);
        });
      }

      return new ReadOnlyCollection<String>(listOfPotentialParameterValues);
    }

    /// <summary>
    /// Checks run in a fixed order: the group must exist, then the parameter must not already be in
    /// the group. The primary mark is set only after the entry has been created.
    /// </summary>
    public void AddParameter(IParameter parameter, bool isPrimaryGroup)
    {
      GroupOperations groupOperations = CreateGroupOperations();
      if (!GroupExists(groupOperations))
        throw new GroupNotFoundException(Id, String.Format("The group {0} doesn't exist.", Id));

      // find out if parameter is already added to this group 
      string parameterId = parameter.Id;
      if (groupOperations.ParameterExists(Id, parameterId))
        throw new ArgumentException(String.Format("A parameter with id {0} already exists in this parameter group.", parameterId), "parameter");


      groupOperations.CreateParameter(Id, parameterId);

      if (isPrimaryGroup)
        groupOperations.MarkParameterAsPrimary(Id, parameterId);
    }

    public void AddParameter(string parameterId, bool isPrimaryGroup)
    {
      // Looks the parameter up through the raw browser, so a parameter hidden by rules or by the
      // group filter can still be added. An unknown id throws ArgumentException before any group
      // check.
      IParameter parameter = GetRawParameterAccess().GetParameter(parameterId);
      if (parameter == null)
        throw new ArgumentException(String.Format("The parameter with id {0} does not exist in the parameter model.", parameterId), "parameterId");

      AddParameter(parameter, isPrimaryGroup);
    }

    public void RemoveParameter(IParameter parameter)
    {
      if (parameter == null)
        throw new ArgumentNullException("parameter");

      RemoveParameter(parameter.Id);
    }

    /// <summary>
    /// A null or empty id is rejected before the group is looked up.
    /// </summary>
    public void RemoveParameter(string parameterId)
    {
      if (String.IsNullOrEmpty(parameterId))
        throw new ArgumentException("parameterId can't be null or empty.", "parameterId");

      GroupOperations groupOperations = CreateGroupOperations();
      if (!GroupExists(groupOperations))
        throw new GroupNotFoundException(Id, String.Format("The group {0} doesn't exist.", Id));

      if (!groupOperations.ParameterExists(Id, parameterId))
        throw new ArgumentException(
          String.Format("The specified parameter {0} already doesn't exist in this parameter group {1}.", parameterId,
                        Id), "parameterId");

      // The flag is read while the parameter is still in this group. A primary parameter then has
      // its primary mark set in the default group, so its primary status moves there on removal.
      if (groupOperations.GetPrimaryFlag(Id, parameterId))
        groupOperations.MarkParameterAsPrimary(Constants.DefaultGroupId, parameterId);

      groupOperations.RemoveParameterFromGroup(Id, parameterId);
    }


    /// <summary>
    /// Walks the filtered ParameterAccess and records each parameter's PrimaryGroup when it differs
    /// from this Id. There is one entry per parameter, so a group can appear several times, and the
    /// list is empty when every parameter is primary here.
    /// </summary>
    public IEnumerable<string> GetOverlappedPrimaryParameterGroups()
    {
      List<string> result = new List<string>();
      foreach (IParameter parameter in ParameterAccess.AllParameters)
      {
        if (parameter.PrimaryGroup != Id)
          result.Add(parameter.PrimaryGroup);
      }
      return result;
    }

    /// <summary>
    /// Reads records until the stream ends or a record is cut short or has a bad length. Such a
    /// partial record is dropped without error, and the group is still marked loaded.
    /// </summary>
    public void Load(Stream stream)
    {
      GroupOperations groupOperations = CreateGroupOperations();
      if (!GroupExists(groupOperations))
        throw new GroupNotFoundException(Id, String.Format("The group {0} doesn't exist.", Id));

      while (true)
      {
        // Read id
        byte[] size = new byte[4];
        // The record layout matches Save: a 4-byte id length in BitConverter's machine byte order,
        // the UTF-16 little-endian id, a 4-byte data length, then the data. For id "P1" with 10
        // data bytes, the record is 4+4+4+10 = 22 bytes.
        if (ReadFully(stream, size, size.Length) < size.Length)
          break;
        Int32 idSize = BitConverter.ToInt32(size, 0);
        // A negative length, or on a seekable stream one longer than the bytes left, ends the read
        // before the buffer is allocated.
        if (!IsReadableLength(stream, idSize))
          break;
        byte[] sizeOfId = new byte[idSize];
        if (ReadFully(stream, sizeOfId, sizeOfId.Length) < sizeOfId.Length)
          break;
        string parameterId = System.Text.Encoding.Unicode.GetString(sizeOfId);


        // Read serialized data model
        byte[] sizeOfData = new byte[4];
        if (ReadFully(stream, sizeOfData, sizeOfData.Length) < sizeOfData.Length)
          break;
        Int32 dataSize = BitConverter.ToInt32(sizeOfData, 0);
        if (!IsReadableLength(stream, dataSize))
          break;
        byte[] serializedData = new byte[dataSize];
        // Reads repeat until the buffer is full; only a stream that ends early is treated as
        // end of data.
        if (ReadFully(stream, serializedData, dataSize) < serializedData.Length)
          break;

        // Ids unknown to the raw browser, or whose parameters are not serializable, are skipped.
        // Values are set through the raw access, not through the rule workflow.
        ISerializableParameter parameter = GetRawParameterAccess().GetParameter(parameterId) as ISerializableParameter;

        if (parameter != null)
          parameter.Deserialize(serializedData);
      }
      // The loop only exits through break, so this line runs after every load that passed the
      // existence check, complete or not.
      groupOperations.SetGroupIsLoaded(Id, true);
    }

    /// <summary>
    /// Writes one record per primary parameter of this group that implements
    /// ISerializableParameter, in the order GetParameterIds returns them; other parameters are left
    /// out. The stream is neither flushed nor closed here.
    /// </summary>
    public void Save(Stream stream)
    {
      IEnumerable<String> parameterIds = GetParameterIds(GetGroupParameterOptions.Primary);

      List<IParameter> serializableParameters = new List<IParameter>();
      foreach (String parameterId in parameterIds)
      {
        IParameter parameter = GetRawParameterAccess().GetParameter(parameterId);
        if (parameter is ISerializableParameter)
          serializableParameters.Add(parameter);
      }

      foreach (IParameter iParameter in serializableParameters)
      {
        ISerializableParameter parameter = iParameter as ISerializableParameter;
        if (!(iParameter is ISerializableParameter))
          throw new InvalidCastException("Failed to cast IParameter to ISerializableParameter.");
        byte[] serializedData = parameter.Serialize();

        // Encoding.Unicode gives two bytes per UTF-16 unit, so the prefix holds the byte count,
        // not the character count.
        byte[] idBuffer = System.Text.Encoding.Unicode.GetBytes(iParameter.Id);
        byte[] idLengthBuffer = BitConverter.GetBytes(idBuffer.Length);
        byte[] dataLengthBuffer = BitConverter.GetBytes(serializedData.Length);

        // Write all data to stream
        stream.Write(idLengthBuffer, 0, idLengthBuffer.Length);
        stream.Write(idBuffer, 0, idBuffer.Length);
        stream.Write(dataLengthBuffer, 0, dataLengthBuffer.Length);
        stream.Write(serializedData, 0, serializedData.Length);
      }
    }

    /// <summary>
    /// Returns the flag that Load sets, and throws when the group is missing.
    /// </summary>
    public bool IsLoaded()
    {
      GroupOperations groupOperations = CreateGroupOperations();
      if (!GroupExists(groupOperations))
        throw new GroupNotFoundException(Id, String.Format("The group {0} doesn't exist.", Id));
      return groupOperations.GetGroupIsLoaded(Id);
    }

    #endregion

    protected virtual IParameterAccess CreateParameterAccess()
    {
      FilterRule groupFilterRule = ParameterGroupFilterRulesManager.GetParameterGroupFilterRule(Id);
      IParameterAccess result;
      // With a filter rule, a second DataModelWorkflow holding only that rule wraps the workflow
      // built from the group's rules. Without one, the rules workflow is used as it is.
      if (groupFilterRule != null)
      {
        RulesCollection ruleCollection = new RulesCollection();
        ruleCollection.Add(groupFilterRule);
        DataModelWorkflow workflow = new DataModelWorkflow(_dataModelContainerBase.CreateWorkflow(_rules), ruleCollection);
        result = new GroupParameterAccessor(Id,
                                            workflow,
                                            _typeContext,
                                            _valueSource);



      }
      else
      {
        result = new GroupParameterAccessor(Id,
                                            _dataModelContainerBase.CreateWorkflow(_rules),
                                            _typeContext,
                                            _valueSource);

      }

      return result;
    }

    /// <summary>
    /// Builds its own operations object. The overload below lets callers reuse one instance for
    /// both the existence check and the calls that follow it.
    /// </summary>
    protected bool GroupExists()
    {
      return GroupExists(CreateGroupOperations());
    }

    protected bool GroupExists(GroupOperations groupOperations)
    {
      return groupOperations.GroupExists(Id);
    }

    /// <summary>
    /// A negative length is never readable. On a seekable stream the length must fit in what
    /// remains: with Length 100 and Position 96, a length of 8 is rejected because 8 &gt; 4. On a
    /// non-seekable stream any non-negative length passes.
    /// </summary>
    private static bool IsReadableLength(Stream stream, int length)
    {
      if (length < 0)
        return false;
      return !stream.CanSeek || length <= stream.Length - stream.Position;
    }

    /// <summary>
    /// Returns the number of bytes read, which is less than count only when Read reports 0 before
    /// the buffer is full.
    /// </summary>
    private static int ReadFully(Stream stream, byte[] buffer, int count)
    {
      int total = 0;
      while (total < count)
      {
        int read = stream.Read(buffer, total, count - total);
        if (read <= 0)
          break;
        total += read;
      }
      return total;
    }

    /// <summary>
    /// A new instance is built on each call, over the container's plain access rather than the
    /// workflow.
    /// </summary>
    private GroupOperations CreateGroupOperations()
    {
      return new GroupOperations(_dataModelContainerBase.GetAccess());
    }

    /// <summary>
    /// Cached after the first call. It reads the container's plain access, so rules and filters do
    /// not affect it.
    /// </summary>
    private IParameterBrowser GetRawParameterAccess()
    {
      if (_rawParameterAccess == null)
        _rawParameterAccess = new ParameterBrowser(_dataModelContainerBase.GetAccess(), _typeContext, _valueSource);

      return _rawParameterAccess;
    }



  }
}
