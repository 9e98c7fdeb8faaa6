#pragma warning disable 1591, 0612, 3021, 8981

using scg = global::System.Collections.Generic;

namespace SolbeLor.Agent.Contracts {

#region Messages

/// <summary>
///   Group membership request
/// </summary>
public record class AddUserToGroupRequest : global::System.IEquatable<AddUserToGroupRequest>
{
  private readonly string samAccountName_;
  private readonly string groupDistinguishedName_;

  /// <summary>
  ///   SAM account name of user to add, or DN of the object to add
  /// </summary>
  public required string SamAccountName {
    get { return samAccountName_; }
    init {
      samAccountName_ = value;
    }
  }

  /// <summary>
  ///   DN of the group to add the user to
  /// </summary>
  public required string GroupDistinguishedName {
    get { return groupDistinguishedName_; }
    init {
      groupDistinguishedName_ = value;
    }
  }

  /// <summary>
  ///   Returns a string representation of this object, for debugging.
  /// </summary>
  public override string ToString() {
    global::System.Text.StringBuilder builder = new global::System.Text.StringBuilder();
    builder.Append("AddUserToGroupRequest");
    builder.Append(" { ");
    // PrintMembers returns true only when it wrote members. The space is added in that case so the
    // output reads "AddUserToGroupRequest { SamAccountName = x, GroupDistinguishedName = y }".
    if (PrintMembers(builder)) {
      builder.Append(' ');
    }
    builder.Append('}');
    return builder.ToString();
  }

  protected virtual bool PrintMembers(global::System.Text.StringBuilder builder) {
    // Nested PrintMembers calls from derived records could recurse deeply, so this throws
    // InsufficientExecutionStackException instead of overflowing the stack.
    global::System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
    builder.Append("SamAccountName = ");
    // A null SamAccountName appends nothing, so the output shows "SamAccountName = " followed by
    // the comma.
    builder.Append(SamAccountName);
    builder.Append(", GroupDistinguishedName = ");
    builder.Append(GroupDistinguishedName);
    return true;
  }

  /// <summary>Gets the hash code of this message instance.</summary>
  /// <returns>Hash code value for this message instance.</returns>
  public override int GetHashCode() {
    // Mixes the hash of the runtime type with each field, multiplying by -1521134295 and letting
    // the sum wrap around. Equal instances of the same type always give equal hashes, and a null
    // field adds zero.
    return (
      (scg::EqualityComparer<global::System.Type>.Default.GetHashCode(EqualityContract) * -1521134295
      + scg::EqualityComparer<string>.Default.GetHashCode(samAccountName_)) * -1521134295
      + scg::EqualityComparer<string>.Default.GetHashCode(groupDistinguishedName_));
  }

#pragma warning disable CS9196, CS0671
  /// <summary>Checks whether this message is logically equal to another message.</summary>
  /// <param name="other">Message to compare with this message.</param>
  /// <returns>
  ///   true if <paramref name="other"/> is a message of the same type as this message instance and
  ///   if all fields in <paramref name="other"/> are equal to the corresponding fields in this
  ///   message instance; otherwise, false.
  /// </returns>
  public virtual bool Equals(AddUserToGroupRequest other) {
    // Compares the two strings through object.Equals, so values count as equal only when both are
    // null or both hold the same characters, and the comparison is ordinal and case-sensitive. Two
    // directory names that differ only in case are therefore unequal.
    return (this is object) && (other is object) && (EqualityContract == other.EqualityContract) && Equals(SamAccountName, other.SamAccountName)
      && Equals(GroupDistinguishedName, other.GroupDistinguishedName);
  }
#pragma warning restore CS9196, CS0671

  /// <summary>
  /// The copy constructor sets every required member. A with-expression clones through it without
  /// needing fresh initializers.
  /// </summary>
  [global::System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
  protected AddUserToGroupRequest(AddUserToGroupRequest original) {
    // Copies the backing fields directly and skips the init accessors. Logic added to those
    // accessors later would not run when a with-expression makes a copy.
    samAccountName_ = original.samAccountName_;
    groupDistinguishedName_ = original.groupDistinguishedName_;
  }

  public AddUserToGroupRequest() {
  }

}

/// <summary>
///   Group operation response
/// </summary>
public record class AddUserToGroupResponse : global::System.IEquatable<AddUserToGroupResponse>
{
  private readonly bool success_;
  private readonly string error_;
  private readonly string errorCode_;

  /// <summary>
  ///   True if membership was added successfully
  /// </summary>
  public required bool Success {
    get { return success_; }
    init {
      success_ = value;
    }
  }

  /// <summary>
  ///   Optional: error message if operation failed
  /// </summary>
  public string Error {
    get { return error_; }
    init {
      error_ = value;
    }
  }

  /// <summary>
  ///   Optional: AD-specific error code if failed
  /// </summary>
  public string ErrorCode {
    get { return errorCode_; }
    init {
      errorCode_ = value;
    }
  }

  /// <summary>
  ///   Returns a string representation of this object, for debugging.
  /// </summary>
  public override string ToString() {
    global::System.Text.StringBuilder builder = new global::System.Text.StringBuilder();
    builder.Append("AddUserToGroupResponse");
    builder.Append(" { ");
    if (PrintMembers(builder)) {
      builder.Append(' ');
    }
    builder.Append('}');
    return builder.ToString();
  }

  protected virtual bool PrintMembers(global::System.Text.StringBuilder builder) {
    global::System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
    builder.Append("Success = ");
    builder.Append(Success.ToString());
    builder.Append(", Error = ");
    // Error and ErrorCode are optional and may be null. Appending null writes nothing, so an unset
    // value prints as "Error = " with no text.
    builder.Append(Error);
    builder.Append(", ErrorCode = ");
    builder.Append(ErrorCode);
    return true;
  }

  /// <summary>Gets the hash code of this message instance.</summary>
  /// <returns>Hash code value for this message instance.</returns>
  public override int GetHashCode() {
    // The chain has one more multiply step than the request, so all three fields and the type
    // affect the result. Equal responses always hash equally.
    return (
      ((scg::EqualityComparer<global::System.Type>.Default.GetHashCode(EqualityContract) * -1521134295
      + scg::EqualityComparer<bool>.Default.GetHashCode(success_)) * -1521134295
      + scg::EqualityComparer<string>.Default.GetHashCode(error_)) * -1521134295
      + scg::EqualityComparer<string>.Default.GetHashCode(errorCode_));
  }

#pragma warning disable CS9196, CS0671
  /// <summary>Checks whether this message is logically equal to another message.</summary>
  /// <param name="other">Message to compare with this message.</param>
  /// <returns>
  ///   true if <paramref name="other"/> is a message of the same type as this message instance and
  ///   if all fields in <paramref name="other"/> are equal to the corresponding fields in this
  ///   message instance; otherwise, false.
  /// </returns>
  public virtual bool Equals(AddUserToGroupResponse other) {
    // The string == operator is ordinal and treats two nulls as equal. A null Error is still
    // unequal to an empty Error.
    return (this is object) && (other is object) && (EqualityContract == other.EqualityContract) && Success == other.Success && Error == other.Error
      && ErrorCode == other.ErrorCode;
  }
#pragma warning restore CS9196, CS0671

  [global::System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
  protected AddUserToGroupResponse(AddUserToGroupResponse original) {
    success_ = original.success_;
    error_ = original.error_;
    errorCode_ = original.errorCode_;
  }

  public AddUserToGroupResponse() {
  }

}

#endregion

}
