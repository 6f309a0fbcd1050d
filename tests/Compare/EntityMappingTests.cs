/*
 * Drives a mapping that pairs source and target entities by name, ignoring case, through its
 * mapping task. It then checks the pairs, the progress percentages and lookup by pair ID, and
 * checks that a mapping whose task throws after building pairs is left empty. NamedEntity,
 * NamedPair and NoOptions are the minimal subclasses NameMapping needs to build pairs.
 */
using System;
using System.Collections.Generic;
using Devart.Compare;
using Devart.DbEntities;
using Devart.Parallel;
using Xunit;

namespace Tests.Compare
{
  internal sealed class NamedEntity : DbEntity
  {
    public NamedEntity(string name) { Name = name; }
    public override string EntityType { get { return "Table"; } }
  }

  internal sealed class NamedPair : EntityPair<IDbEntity>
  {
    public NamedPair(IMapping owner, IDbEntity source, IDbEntity target) : base(owner, source, target) { }
  }

  internal sealed class NoOptions : OptionsStorage { }

  /// <summary>Maps entities by name, ignoring case; optionally fails after mapping.</summary>
  internal sealed class NameMapping : EntityMapping<NamedPair, IDbEntity>
  {
    internal IDbEntity[] Sources, Targets;
    internal bool Fail;

    public NameMapping() : base(new NamedPair(null, new NamedEntity("db"), null), new NoOptions()) { }

    protected override NamedPair CreatePair(IDbEntity source, IDbEntity target) { return new NamedPair(this, source, target); }
    /// <summary>
    /// Counts both sides, 2 + 2 = 4 in these tests, which matches the units PerformMapping reports:
    /// 2 for a matched pair and 1 for an entity without a partner.
    /// </summary>
    protected override int EstimateObjectsCount() { return Sources.Length + Targets.Length; }
    protected override string[] SplitName(string fullName) { return new[] { fullName }; }
    protected override string GetEntityNameForPairID(string[] names) { return names[0]; }
    protected override string GetEntityNameForPairID(IDbEntity entity) { return entity.Name; }

    protected internal override void PerformMapping(IAsyncTask asyncTask)
    {
      IMappingProgress progress = (IMappingProgress)asyncTask.Items[0];
      List<IDbEntity> targets = new List<IDbEntity>(Targets);
      foreach (IDbEntity source in Sources)
      {
        IDbEntity target = targets.Find(t => string.Equals(t.Name, source.Name, StringComparison.OrdinalIgnoreCase));
        // Removing the match keeps a target from pairing twice and leaves only unmatched targets
        // for the second loop. When no match is found, removing null leaves the list as it is.
        targets.Remove(target);
        Map(source, target);
        progress.OnProgress(target == null ? 1 : 2);
      }
      foreach (IDbEntity target in targets)
      {
        Map(default(IDbEntity), target);
        progress.OnProgress(1);
      }
      // The throw comes after every pair is built, so the test can check that the base discards
      // them on failure.
      if (Fail)
        throw new InvalidOperationException("mapping failed");
    }

    public void Run() { DoMappingInternal(); }
  }

  public class EntityMappingTests
  {
    private static NameMapping Mapping(bool fail)
    {
      return new NameMapping
      {
        Sources = new IDbEntity[] { new NamedEntity("T1"), new NamedEntity("T2") },
        Targets = new IDbEntity[] { new NamedEntity("t1"), new NamedEntity("T3") },
        Fail = fail
      };
    }

    [Fact]
    public void MappingTaskBuildsPairsReportsProgressAndFindsPairsById()
    {
      NameMapping mapping = Mapping(false);
      List<int> percentages = new List<int>();
      mapping.MappingProgress += percentages.Add;
      mapping.Run();

      Assert.Equal(3, mapping.Count);
      // With 4 units expected, T1 with t1 reports 2 (50%), T2 alone reports 1 (75%) and T3 alone
      // reports 1 (100%).
      Assert.Equal(new[] { 50, 75, 100 }, percentages);
      // Names equal ignoring case give a single-name ID; a missing side shows as <null>.
      Assert.Same(mapping[0], mapping["t1"]);
      Assert.Same(mapping[1], mapping["T2/<null>"]);
      Assert.Null(mapping[1].Target);
      Assert.Same(mapping[2], mapping["<null>/T3"]);
    }

    [Fact]
    public void FailedMappingTaskDiscardsThePairsItBuilt()
    {
      NameMapping mapping = Mapping(true);
      mapping.Run();
      Assert.Equal(0, mapping.Count);
    }
  }
}
