/*
 * Lets other scripts receive the collision and trigger messages that Unity's physics sends to this
 * GameObject, for both 3D and 2D physics. A caller registers a handler through a Subscribe method,
 * which stores it in the matching multicast delegate field. When Unity calls a message method such
 * as OnCollisionEnter on this component, the pass-through forwards the Collision or Collider
 * argument to every stored handler. Each of the twelve events has its own delegate type, field,
 * Subscribe method, Unsubscribe method and pass-through, and all twelve follow the same pattern. A
 * handler stays registered until the matching Unsubscribe removes it.
 */
using System;
using System.Linq;
using UnityEngine;

// Utility for finding a collision when it's outside the specific GameObject's Collider
//  Useful for ignore collisions between Head-Body Collider, but still allow Head-Wall collisions to be detected
public class CollisionEventRedirector : MonoBehaviour {
	/// <summary>
	/// Adds del at most once: a handler already in the invocation list is not added again, so
	/// repeated calls from the same subscriber do not make it fire more than once per event. The
	/// other Subscribe methods below work the same way.
	/// </summary>
	public void Subscribe_OnCollisionEnter(Delegate_OnCollisionEnter del) {
		// When no handler is stored yet, del becomes the whole delegate. The check below then
		// finds it in the list and skips the +=, so the first handler is stored once, not twice.
		if (d_OnCollisionEnter == null) {
			d_OnCollisionEnter = del;
		}

		// Contains uses Delegate equality, which matches the same method on the same target
		// object. For example, subscribing A, then A again, then B gives an invocation list of A,
		// B.
		bool hasNotSubbedAlready = d_OnCollisionEnter.GetInvocationList().Contains(del) == false;
		if (hasNotSubbedAlready) {
			d_OnCollisionEnter += del;
		}
	}
	public void Subscribe_OnCollisionExit(Delegate_OnCollisionExit del) {
		if (d_OnCollisionExit == null) {
			d_OnCollisionExit = del;
		}

		bool hasNotSubbedAlready = d_OnCollisionExit.GetInvocationList().Contains(del) == false;
		if (hasNotSubbedAlready) {
			d_OnCollisionExit += del;
		}
	}
	public void Subscribe_OnCollisionStay(Delegate_OnCollisionStay del) {
		if (d_OnCollisionStay == null) {
			d_OnCollisionStay = del;
		}

		bool hasNotSubbedAlready = d_OnCollisionStay.GetInvocationList().Contains(del) == false;
		if (hasNotSubbedAlready) {
			d_OnCollisionStay += del;
		}
	}

	public void Subscribe_OnTriggerEnter(Delegate_OnTriggerEnter del) {
		if (d_OnTriggerEnter == null) {
			d_OnTriggerEnter = del;
		}

		bool hasNotSubbedAlready = d_OnTriggerEnter.GetInvocationList().Contains(del) == false;
		if (hasNotSubbedAlready) {
			d_OnTriggerEnter += del;
		}
	}
	public void Subscribe_OnTriggerExit(Delegate_OnTriggerExit del) {
		if (d_OnTriggerExit == null) {
			d_OnTriggerExit = del;
		}

		bool hasNotSubbedAlready = d_OnTriggerExit.GetInvocationList().Contains(del) == false;
		if (hasNotSubbedAlready) {
			d_OnTriggerExit += del;
		}
	}
	public void Subscribe_OnTriggerStay(Delegate_OnTriggerStay del) {
		if (d_OnTriggerStay == null) {
			d_OnTriggerStay = del;
		}

		bool hasNotSubbedAlready = d_OnTriggerStay.GetInvocationList().Contains(del) == false;
		if (hasNotSubbedAlready) {
			d_OnTriggerStay += del;
		}
	}

    public void Subscribe_OnCollisionEnter2D(Delegate_OnCollisionEnter2D del) {
		if (d_OnCollisionEnter2D == null) {
			d_OnCollisionEnter2D = del;
		}

		bool hasNotSubbedAlready = d_OnCollisionEnter2D.GetInvocationList().Contains(del) == false;
		if (hasNotSubbedAlready) {
			d_OnCollisionEnter2D += del;
		}
	}
	public void Subscribe_OnCollisionExit2D(Delegate_OnCollisionExit2D del) {
		if (d_OnCollisionExit2D == null) {
			d_OnCollisionExit2D = del;
		}

		bool hasNotSubbedAlready = d_OnCollisionExit2D.GetInvocationList().Contains(del) == false;
		if (hasNotSubbedAlready) {
			d_OnCollisionExit2D += del;
		}
	}
	public void Subscribe_OnCollisionStay2D(Delegate_OnCollisionStay2D del) {
		if (d_OnCollisionStay2D == null) {
			d_OnCollisionStay2D = del;
		}

		bool hasNotSubbedAlready = d_OnCollisionStay2D.GetInvocationList().Contains(del) == false;
		if (hasNotSubbedAlready) {
			d_OnCollisionStay2D += del;
		}
	}

	public void Subscribe_OnTriggerEnter2D(Delegate_OnTriggerEnter2D del) {
		if (d_OnTriggerEnter2D == null) {
			d_OnTriggerEnter2D = del;
		}

		bool hasNotSubbedAlready = d_OnTriggerEnter2D.GetInvocationList().Contains(del) == false;
		if (hasNotSubbedAlready) {
			d_OnTriggerEnter2D += del;
		}
	}
	public void Subscribe_OnTriggerExit2D(Delegate_OnTriggerExit2D del) {
		if (d_OnTriggerExit2D == null) {
			d_OnTriggerExit2D = del;
		}

		bool hasNotSubbedAlready = d_OnTriggerExit2D.GetInvocationList().Contains(del) == false;
		if (hasNotSubbedAlready) {
			d_OnTriggerExit2D += del;
		}
	}
	public void Subscribe_OnTriggerStay2D(Delegate_OnTriggerStay2D del) {
		if (d_OnTriggerStay2D == null) {
			d_OnTriggerStay2D = del;
		}

		bool hasNotSubbedAlready = d_OnTriggerStay2D.GetInvocationList().Contains(del) == false;
		if (hasNotSubbedAlready) {
			d_OnTriggerStay2D += del;
		}
	}

	/// <summary>
	/// Removes the last occurrence of del from the list. Removing a handler that was never added
	/// leaves the field unchanged, and removing the only handler sets the field back to null. The
	/// other Unsubscribe methods work the same way.
	/// </summary>
	public void Unsubscribe_OnCollisionEnter(Delegate_OnCollisionEnter del) {
        d_OnCollisionEnter -= del;
    }
	public void Unsubscribe_OnCollisionExit(Delegate_OnCollisionExit del) {
        d_OnCollisionExit -= del;
    }
	public void Unsubscribe_OnCollisionStay(Delegate_OnCollisionStay del) {
        d_OnCollisionStay -= del;
    }

	public void Unsubscribe_OnTriggerEnter(Delegate_OnTriggerEnter del) {
        d_OnTriggerEnter -= del;
    }
	public void Unsubscribe_OnTriggerExit(Delegate_OnTriggerExit del) {
        d_OnTriggerExit -= del;
    }
	public void Unsubscribe_OnTriggerStay(Delegate_OnTriggerStay del) {
        d_OnTriggerStay -= del;
    }

	public void Unsubscribe_OnCollisionEnter2D(Delegate_OnCollisionEnter2D del) {
        d_OnCollisionEnter2D -= del;
    }
	public void Unsubscribe_OnCollisionExit2D(Delegate_OnCollisionExit2D del) {
        d_OnCollisionExit2D -= del;
    }
	public void Unsubscribe_OnCollisionStay2D(Delegate_OnCollisionStay2D del) {
        d_OnCollisionStay2D -= del;
    }

    public void Unsubscribe_OnTriggerEnter2D(Delegate_OnTriggerEnter2D del) {
        d_OnTriggerEnter2D -= del;
    }
    public void Unsubscribe_OnTriggerExit2D(Delegate_OnTriggerExit2D del) {
        d_OnTriggerExit2D -= del;
    }
    public void Unsubscribe_OnTriggerStay2D(Delegate_OnTriggerStay2D del) {
        d_OnTriggerStay2D -= del;
    }

// ------------------------------
// Collision Event Pass Throughs
void OnCollisionEnter(Collision collision) {
	// The null check covers the case where no handler was ever subscribed or all have been
	// removed. Invoke runs the handlers in the order they were subscribed.
	if (d_OnCollisionEnter != null) {
		d_OnCollisionEnter.Invoke(collision);
	}
}
void OnCollisionStay(Collision collision) {
	// Unity sends Stay on every physics step while contact lasts, so these handlers run
	// repeatedly, not once.
	if (d_OnCollisionStay != null) {
		d_OnCollisionStay.Invoke(collision);
	}
}
void OnCollisionExit(Collision collision) {
	// Exit is sent once, when the contact ends.
	if (d_OnCollisionExit != null) {
		d_OnCollisionExit.Invoke(collision);
	}
}

void OnTriggerEnter(Collider collider) {
	// Trigger messages pass the other Collider rather than a Collision, so trigger handlers get no
	// contact points.
	if (d_OnTriggerEnter != null) {
		d_OnTriggerEnter.Invoke(collider);
	}
}

void OnTriggerExit(Collider collider) {
	if (d_OnTriggerExit != null) {
		d_OnTriggerExit.Invoke(collider);
	}
}
void OnTriggerStay(Collider collider) {
	if (d_OnTriggerStay != null) {
		d_OnTriggerStay.Invoke(collider);
	}
}

void OnCollisionEnter2D(Collision2D collision) {
	// The 2D pass-throughs are driven by Unity's 2D physics and carry Collision2D or Collider2D,
	// so 3D handlers never see 2D contacts, and the reverse.
	if (d_OnCollisionEnter2D != null) {
		d_OnCollisionEnter2D.Invoke(collision);
	}
}
void OnCollisionStay2D(Collision2D collision) {
	if (d_OnCollisionStay2D != null) {
		d_OnCollisionStay2D.Invoke(collision);
	}
}
void OnCollisionExit2D(Collision2D collision) {
	if (d_OnCollisionExit2D != null) {
		d_OnCollisionExit2D.Invoke(collision);
	}
}

void OnTriggerEnter2D(Collider2D collider) {
	if (d_OnTriggerEnter2D != null) {
		d_OnTriggerEnter2D.Invoke(collider);
	}
}
void OnTriggerExit2D(Collider2D collider) {
	if (d_OnTriggerExit2D != null) {
		d_OnTriggerExit2D.Invoke(collider);
	}
}
void OnTriggerStay2D(Collider2D collider) {
	if (d_OnTriggerStay2D != null) {
		d_OnTriggerStay2D.Invoke(collider);
	}
}
// ------------------------------




// ------------------------------
// Collision Event Pass Throughs
// 3D
public delegate void Delegate_OnCollisionEnter(Collision collision);
/// <summary>
/// Each delegate type matches the parameter Unity passes to one message, so each field and
/// Subscribe method accepts only handlers with that signature.
/// </summary>
public delegate void Delegate_OnCollisionStay(Collision collision);
public delegate void Delegate_OnCollisionExit(Collision collision);

public delegate void Delegate_OnTriggerEnter(Collider collider);
public delegate void Delegate_OnTriggerExit(Collider collider);
public delegate void Delegate_OnTriggerStay(Collider collider);

// 2D
public delegate void Delegate_OnCollisionEnter2D(Collision2D collision);
public delegate void Delegate_OnCollisionStay2D(Collision2D collision);
public delegate void Delegate_OnCollisionExit2D(Collision2D collision);

public delegate void Delegate_OnTriggerEnter2D(Collider2D collider);
public delegate void Delegate_OnTriggerExit2D(Collider2D collider);
public delegate void Delegate_OnTriggerStay2D(Collider2D collider);

// Cached delegates (so can be added and removed from these delegates)
private Delegate_OnCollisionEnter d_OnCollisionEnter = null;
/// <summary>
/// Each field holds the multicast delegate for one event. It is null while no handler is
/// subscribed, which both the Subscribe methods and the pass-throughs test for.
/// </summary>
private Delegate_OnCollisionExit d_OnCollisionExit = null;
private Delegate_OnCollisionStay d_OnCollisionStay = null;

private Delegate_OnTriggerEnter d_OnTriggerEnter = null;
private Delegate_OnTriggerExit d_OnTriggerExit = null;
private Delegate_OnTriggerStay d_OnTriggerStay = null;

private Delegate_OnCollisionEnter2D d_OnCollisionEnter2D = null;
private Delegate_OnCollisionExit2D d_OnCollisionExit2D = null;
private Delegate_OnCollisionStay2D d_OnCollisionStay2D = null;

private Delegate_OnTriggerEnter2D d_OnTriggerEnter2D = null;
private Delegate_OnTriggerExit2D d_OnTriggerExit2D = null;
private Delegate_OnTriggerStay2D d_OnTriggerStay2D = null;


}
