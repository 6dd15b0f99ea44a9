#!/bin/bash
# Health check of the Kubernetes target %DEPLOYMENTTARGETID%: the cluster must answer kubectl.
echo "Checking the cluster (thumbprint %THUMBPRINT%)"
if ! kubectl version --request-timeout=60s; then
  echo "The Kubernetes target %DEPLOYMENTTARGETID% could not reach its cluster."
  exit 1
fi
