using System.Linq.Expressions;
using LiteDB;

namespace tons;

/// <summary>
/// One LiteDB collection. Rows are matched by the key that SetPrimaryKey sets.
/// </summary>
public class EzTable<T>
{
    LiteCollection<T> theTable;
    BsonExpression keyExpression;
    Func<T, object> keyOf;

    /// <summary>
    /// The rows of the latest FindAll or Find with a predicate.
    /// </summary>
    public List<T> LastEnums { get; private set; } = new List<T>();

    public EzTable(LiteCollection<T> table)
    {
        theTable = table;
    }

    public bool SetPrimaryKey<K>(Expression<Func<T, K>> keySelector, bool unique)
    {
        keyExpression = BsonMapper.Global.GetExpression(keySelector);
        Func<T, K> key = keySelector.Compile();
        keyOf = x => key(x);
        return theTable.EnsureIndex(keySelector, unique);
    }

    public List<T> FindAll()
    {
        LastEnums = theTable.FindAll().ToList();
        return LastEnums;
    }

    public List<T> Find(Expression<Func<T, bool>> predicate)
    {
        LastEnums = theTable.Find(predicate).ToList();
        return LastEnums;
    }

    public List<T> Find(string field, BsonValue value)
    {
        return theTable.Find(Query.EQ(field, value)).ToList();
    }

    public BsonValue Add(T item)
    {
        return Insert(item);
    }

    /// <summary>
    /// An Id of 0 gets a new one.
    /// </summary>
    public BsonValue Insert(T item)
    {
        return theTable.Insert(item);
    }

    /// <summary>
    /// The row holding the item's key is replaced and keeps its own Id; with no such row, the row
    /// with the item's Id is updated. False when neither exists.
    /// </summary>
    public bool Update(T item)
    {
        if (keyExpression != null)
        {
            T row = theTable.FindOne(Query.EQ(keyExpression.Source, new BsonValue(keyOf(item))));
            if (row != null)
            {
                theTable.EntityMapper.Id.Setter(item, theTable.EntityMapper.Id.Getter(row));
            }
        }
        return theTable.Update(item);
    }

    public int Delete(string field, BsonValue value)
    {
        return theTable.DeleteMany(Query.EQ(field, value));
    }
}
