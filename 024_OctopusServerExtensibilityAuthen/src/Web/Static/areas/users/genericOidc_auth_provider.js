// Starts an OpenID Connect sign-in: asks the server for the provider's address, then sends the
// browser there; the provider sends it back to the server signed in.
function genericOidcSignIn(redirectAfterLoginTo) {
    return fetch("/api/users/authenticate/genericOidc", {
        method: "POST",
        credentials: "same-origin",
        headers: { "Content-Type": "application/json" },
        body: JSON.stringify({ RedirectAfterLoginTo: redirectAfterLoginTo })
    })
        .then(function (response) { return response.json(); })
        .then(function (link) { window.location.href = link.externalAuthenticationUrl; });
}
