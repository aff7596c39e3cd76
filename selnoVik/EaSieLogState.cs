using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace selnoVik {
	/// <summary>
	/// Represents a logging state.
	/// </summary>
	public class EaSieLogState : IDictionary<string, object> {

		/// <summary>
		/// The "{OriginalFormat}" entry holds one of these templates. Microsoft.Extensions.Logging
		/// reads that key as the message template, and structured loggers fill the placeholders
		/// from the other keys. The @ asks for Properties to be logged as a structure, not as text.
		/// </summary>
		private const string _messageTemplate = "{Message} {@Properties}";
		private const string _messageTemplateWithoutArgs = "{Message}";

		/// <summary>
		/// Message, Category, Method, LogSequence, Properties and "{OriginalFormat}" all live here,
		/// so enumerating the state hands them to the logger as key/value pairs.
		/// </summary>
		private readonly Dictionary<string, object> internalState = new Dictionary<string, object>();

		/// <summary>
		/// Gets the log message.
		/// </summary>
		/// <value>The message.</value>
		public string Message {
			get { return GetPropertyInternal<string>("Message"); }
			set { SetPropertyInternal("Message", value); }
		}

		/// <summary>
		/// Gets the format arguments.
		/// </summary>
		/// <value>The arguments.</value>
		public object[] Arguments { get; set; }

		/// <summary>
		/// Gets the log category.
		/// </summary>
		/// <value>The log category.</value>
		public LogCategory Category {
			get { return GetValueTypInternal<LogCategory>("Category"); }
			set { SetValueTypeInternal("Category", value); }
		}

		/// <summary>
		/// Gets the method.
		/// </summary>
		/// <value>The method.</value>
		public string Method {
			get { return GetPropertyInternal<string>("Method"); }
			set { SetPropertyInternal("Method", value); }
		}

		/// <summary>
		/// Gets or sets the type of the log sequence.
		/// </summary>
		/// <value>The type of the log sequence.</value>
		public LogSequenceType LogSequence {
			get { return GetValueTypInternal<LogSequenceType>("LogSequence"); }
			set { SetValueTypeInternal("LogSequence", value); }
		}

		/// <summary>
		/// Gets the structured log properties.
		/// </summary>
		/// <value>The properties.</value>
		public IReadOnlyDictionary<string, object> Properties {
			// Null unless the params constructor ran, since only that one sets Properties.
			get { return GetPropertyInternal<IReadOnlyDictionary<string, object>>("Properties"); }
			set { SetPropertyInternal("Properties", value); }
		}

		/// <summary>
		/// Gets an <see cref="T:System.Collections.Generic.ICollection`1"/> containing the keys of the <see cref="internalState"/>.
		/// </summary>
		/// <returns>An <see cref="T:System.Collections.Generic.ICollection`1"/> containing the keys of the object that implements <see cref="T:System.Collections.Generic.IDictionary`2"/>.</returns>
		public ICollection<string> Keys {
			get { return internalState.Keys; }
		}

		/// <summary>
		/// Gets an <see cref="T:System.Collections.Generic.ICollection`1"/> containing the values in the <see cref="internalState"/>.
		/// </summary>
		/// <returns>An <see cref="T:System.Collections.Generic.ICollection`1"/> containing the values in the object that implements <see cref="T:System.Collections.Generic.IDictionary`2"/>.</returns>
		public ICollection<object> Values {
			get { return internalState.Values; }
		}

		/// <summary>
		/// Gets the number of elements contained in the <see cref="internalState"/>.
		/// </summary>
		/// <returns>The number of elements contained in the <see cref="internalState"/>.</returns>
		public int Count {
			get { return internalState.Count; }
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="internalState"/> is read-only.
		/// </summary>
		/// <returns>true if the <see cref="internalState"/> is read-only; otherwise, false.</returns>
		public bool IsReadOnly {
			// A Dictionary is never read-only, so this is false.
			get { return ((ICollection<KeyValuePair<string, object>>)internalState).IsReadOnly; }
		}

		/// <summary>
		/// Gets or sets the <see cref="System.Object"/> with the specified key.
		/// </summary>
		/// <value>The <see cref="System.Object"/>.</value>
		/// <param name="key">The key.</param>
		/// <returns></returns>
		public object this[string key] {
			// Throws KeyNotFoundException for a missing key; TryGetValue tests without throwing.
			get { return internalState[key]; }
			set { internalState[key] = value; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EaSieLogState"/> class.
		/// </summary>
		/// <param name="logMessage">The log message.</param>
		/// <param name="category">The category.</param>
		/// <param name="squenceType">Type of the squence.</param>
		/// <param name="memberName">Name of the member.</param>
		public EaSieLogState(string logMessage, LogCategory category, LogSequenceType squenceType, [CallerMemberName] string memberName = "") {

			// Every constructor ends up here, so these four keys and "{OriginalFormat}" are always
			// set; the params constructor replaces the template afterwards.
			LogSequence = squenceType;
			Category = category;
			Method = memberName;
			// A null message is stored as empty text.
			Message = logMessage ?? string.Empty;
			SetPropertyInternal("{OriginalFormat}", _messageTemplateWithoutArgs);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EaSieLogState"/> class.
		/// </summary>
		/// <param name="category">The category.</param>
		/// <param name="squenceType">Type of the squence.</param>
		/// <param name="memberName">Name of the member.</param>
		public EaSieLogState(LogCategory category, LogSequenceType squenceType, [CallerMemberName] string memberName = "") :
							 this(string.Empty, category, squenceType, memberName) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EaSieLogState"/> class.
		/// </summary>
		/// <param name="squenceType">Type of the squence.</param>
		/// <param name="memberName">Name of the member.</param>
		public EaSieLogState(LogSequenceType squenceType, [CallerMemberName] string memberName = "") :
							 this(string.Empty, LogCategory.Diagnostic, squenceType, memberName) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EaSieLogState"/> class.
		/// </summary>
		/// <param name="logMessage">The log message.</param>
		/// <param name="category">The category.</param>
		/// <param name="memberName">Name of the member.</param>
		public EaSieLogState(string logMessage, LogCategory category, [CallerMemberName] string memberName = "") :
					 this(logMessage, category, LogSequenceType.Default, memberName) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EaSieLogState"/> class.
		/// </summary>
		/// <param name="logMessage">The log message.</param>
		/// <param name="squenceType">Type of the squence.</param>
		/// <param name="memberName">Name of the member.</param>
		public EaSieLogState(string logMessage, LogSequenceType squenceType, [CallerMemberName] string memberName = "") :
					 this(logMessage, LogCategory.Diagnostic, squenceType, memberName) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EaSieLogState"/> class.
		/// </summary>
		/// <param name="category">The category.</param>
		/// <param name="memberName">Name of the member.</param>
		public EaSieLogState(LogCategory category, [CallerMemberName] string memberName = "") :
					 this(string.Empty, category, LogSequenceType.Default, memberName) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EaSieLogState"/> class.
		/// </summary>
		/// <param name="ex">The exception whose message is logged.</param>
		/// <param name="memberName">Name of the member.</param>
		public EaSieLogState(Exception ex, [CallerMemberName] string memberName = "") :
			this(string.Empty, LogCategory.Exception, LogSequenceType.Default, memberName) {

			// A null exception leaves the message empty; the category is still Exception.
			if (ex != null)
				Message = ex.Message;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EaSieLogState" /> class.
		/// </summary>
		/// <param name="logMessage">The log message.</param>
		/// <param name="memberName">Name of the member.</param>
		/// <param name="args">The format arguments, kept as the structured properties arg0, arg1, ...</param>
		public EaSieLogState([Optional]string logMessage, [CallerMemberName]string memberName = "", params object[] args) :
			this(logMessage, LogCategory.Diagnostic, LogSequenceType.Default, memberName) {

			// Arguments is an ordinary property, not stored in the dictionary; only the arg copies
			// reach the logger. With no extra arguments args is an empty array; null comes only
			// when passed explicitly, and gives empty Properties.
			Arguments = args;
			var i = 0;
			var values = new Dictionary<string, object>();

			if (Arguments != null) {
				foreach (var item in Arguments) {
					// Example: args ("x", 5) give arg0 = "x" and arg1 = 5.
					values.Add(string.Format("arg{0}", i), item);
					i++;
				}
			}

			Properties = values;

			// The template with {@Properties} is used only when there is at least one argument.
			if (Properties.Count > 0)
				SetPropertyInternal("{OriginalFormat}", _messageTemplate);
			else
				SetPropertyInternal("{OriginalFormat}", _messageTemplateWithoutArgs);
		}

		/// <summary>
		/// Overwrites silently, unlike Add, which throws on an existing key.
		/// </summary>
		void SetPropertyInternal<T>(string propName, T value) where T : class {

			internalState[propName] = value;
		}

		T GetPropertyInternal<T>(string propName) where T : class {

			// A missing key and a value of another type both give null.
			return internalState.TryGetValue(propName, out var value) ? value as T : null;
		}

		V SetValueTypeInternal<V>(string propName, V value) where V : struct {

			internalState[propName] = value;
			return (V)internalState[propName];
		}

		V GetValueTypInternal<V>(string propName) where V : struct {

			// Throws KeyNotFoundException when the key is missing, and InvalidCastException when
			// another type was stored under it, e.g. through the indexer.
			return (V)internalState[propName];
		}

		/// <summary>
		/// Adds the log state set as parameter to the <see cref="internalState"/> using the key parameter.
		/// </summary>
		/// <param name="key">The key of the state to add to the <see cref="internalState"/>.</param>
		/// <param name="value">The state to add to the <see cref="internalState"/>.</param>
		public void Add(string key, object value) {

			// Throws ArgumentException when the key exists, including the built-in keys such as
			// "Message".
			internalState.Add(key, value);
		}

		/// <summary>
		/// Determines whether the <see cref="internalState"/> contains an element with the specified key.
		/// </summary>
		/// <param name="key">The key to search for in the <see cref="internalState"/>.</param>
		/// <returns>true if the <see cref="internalState"/> contains an element with the key; otherwise, false.</returns>
		public bool ContainsKey(string key) {

			return internalState.ContainsKey(key);
		}

		/// <summary>
		/// Removes the value with the specified key from the <see cref="internalState"/>.
		/// </summary>
		/// <param name="key">The key of the element to remove.</param>
		/// <returns>true if the element is successfully removed; otherwise, false.  This method also returns false if <paramref name="key"/> was not found in the original <see cref="internalState"/>.</returns>
		public bool Remove(string key) {

			// Removing a built-in key such as "Category" makes its property getter throw.
			return internalState.Remove(key);
		}

		/// <summary>
		/// Gets the value associated with the specified key.
		/// </summary>
		/// <param name="key">The key whose value to get.</param>
		/// <param name="value">When this method returns, the value associated with the specified key, if the key is found; otherwise, the default value for the type of the value parameter. This parameter is passed uninitialized.</param>
		/// <returns>true if the key was found in the <see cref="internalState"/>; otherwise, false.</returns>
		public bool TryGetValue(string key, out object value) {

			return internalState.TryGetValue(key, out value);
		}

		/// <summary>
		/// Adds an item to the <see cref="internalState"/>.
		/// </summary>
		/// <param name="item">The object to add to the <see cref="internalState"/>.</param>
		public void Add(KeyValuePair<string, object> item) {

			internalState.Add(item.Key, item.Value);
		}

		/// <summary>
		/// Removes all items from the <see cref="internalState"/>.
		/// </summary>
		public void Clear() {

			// After Clear, the Category and LogSequence getters throw and the string properties
			// read as null.
			internalState.Clear();
		}

		/// <summary>
		/// Determines whether the <see cref="internalState"/> contains a specific value.
		/// </summary>
		/// <param name="item">The object to locate in the <see cref="internalState"/>.</param>
		/// <returns>true if <paramref name="item"/> is found in the <see cref="internalState"/>; otherwise, false.</returns>
		public bool Contains(KeyValuePair<string, object> item) {

			// Values are compared with object.Equals, so boxed value types compare by value.
			return (internalState.ContainsKey(item.Key) && Equals(internalState[item.Key], item.Value));
		}

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="arrayIndex">Index of the array.</param>
        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) {

            ((ICollection<KeyValuePair<string, object>>)internalState).CopyTo(array, arrayIndex);
        }

		/// <summary>
		/// Removes the first occurrence of a specific object from the <see cref="internalState"/>.
		/// </summary>
		/// <param name="item">The object to remove from the <see cref="internalState"/>.</param>
		/// <returns>true if <paramref name="item"/> was successfully removed from the <see cref="internalState"/>; otherwise, false. This method also returns false if <paramref name="item"/> is not found in the original <see cref="internalState"/>.</returns>
		public bool Remove(KeyValuePair<string, object> item) {

			// Removes only when both key and value match.
			return ((ICollection<KeyValuePair<string, object>>)internalState).Remove(item);
		}

		/// <summary>
		/// Returns an enumerator that iterates through the <see cref="internalState"/>.
		/// </summary>
		/// <returns>An enumerator that iterates through the <see cref="internalState"/>.</returns>
		public IEnumerator<KeyValuePair<string, object>> GetEnumerator() {

			// Dictionary does not guarantee the order of the entries.
			return ((IEnumerable<KeyValuePair<string, object>>)internalState).GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator that iterates through a collection.
		/// </summary>
		/// <returns>An <see cref="T:System.Collections.IEnumerator" /> object that can be used to iterate through the collection.</returns>
		IEnumerator IEnumerable.GetEnumerator() {

			return ((IEnumerable)internalState).GetEnumerator();
		}
	}
}
