/// <summary>
/// Looks up localized strings by zero-based index, using one-based keys. With prefix "Tip", index 0
/// reads key "Tip1". The pattern subclass instead localizes a single format string and inserts
/// index + 1 into it.
/// </summary>
public class LocalizedTextCollection
{
	string prefix;
	
	public LocalizedTextCollection(string prefix)
	{
		this.prefix = prefix;
	}

	/// <summary>
	/// Leaves prefix null; it exists only for subclasses that replace the indexer.
	/// </summary>
	protected LocalizedTextCollection()
	{
	}

	public virtual string this[int index]
	{
		get { return TextDatabase.Localize(prefix + (index + 1), true); }
	}
}

public class LocalizedTextCollectionPattern : LocalizedTextCollection
{
	string pattern;

	public LocalizedTextCollectionPattern(string pattern)
	{
		this.pattern = pattern;
	}

	public override string this[int index]
	{
		get
		{ return string.Format(TextDatabase.Localize(pattern, true), index + 1); }
	}
}
